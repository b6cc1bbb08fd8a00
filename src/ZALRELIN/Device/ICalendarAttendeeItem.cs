/*
 * Declares an event attendee with an integer Id and an editable name and email.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarAttendeeItem : IDataItem
    {
        int Id { get; }
        string Name { get; set; }
        string Email { get; set; }
    }
}
