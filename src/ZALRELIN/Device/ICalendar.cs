/*
 * Declares one calendar with its owning account, integer Id and editable name.
 */
namespace ZALRELIN.Device
{
    public interface ICalendar : IDataItem, IMobileItemSync
    {
        string AccountName { get; }
        string AccountType { get; }
        int Id { get; }
        string Name { get; set; }
    }
}
