/*
 * Gathers a device's contacts, groups, accounts and property labels together with the supported
 * Capacitabibities. It inherits read sync and a clear-all operation.
 */
namespace ZALRELIN.Device
{
    public interface IContactManager : IMobileReadSync, IMobileClearAll
    {
        IContactList Contacts { get; }
        IContactGroupList Groups { get; }
        IContactAccountList Accounts { get; }
        IContactPropertyLabelList Labels { get; }
        ContactCapacitabilities Capacitabibities { get; }
    }
}
