/*
 * Declares a contact's address list. Entries are added by label name or by label Id, found by
 * integer Id, and the list has its own RejectChanges.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactAddressPropertyList : System.Collections.Generic.IList<IAddressProperty>
    {
        IAddressProperty Add(string name);
        IAddressProperty Add(int labelId);
        IAddressProperty Find(int id);
        void RejectChanges();
    }
}
