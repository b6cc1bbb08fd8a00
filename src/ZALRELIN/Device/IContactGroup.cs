/*
 * Declares a contact group with a name, note, owning account and settable member count. Members is
 * a read-only array of contacts.
 */
namespace ZALRELIN.Device
{
    public interface IContactGroup : IDataItem, IIntIdKeyDataItem, 
            IMobileItemSync
    {
        string Name { get; set; }
        string Note { get; set; }
        string AccountType { get; set; }
        string AccountName { get; set; }
        int MemberCount { get; set; }
        IContact[]    Members { get; }
    }
}
