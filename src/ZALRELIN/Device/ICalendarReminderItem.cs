/*
 * Declares an event reminder keyed by an integer Id, holding a long Minutes value.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarReminderItem : IDataItem
    {
        int Id { get; }
        long Minutes { get; set; }
    }
}
