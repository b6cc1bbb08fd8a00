/*
 * Declares a contact's group memberships. Contains and Add take a group Id, while Find takes the
 * membership entry's own Id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactGroupPropertyList : System.Collections.Generic.IList<IContactGroupProperty>
    {
        bool Contains(int groupid);
        IContactGroupProperty Add(int groupid);
        IContactGroupProperty Find(int id);
        void RejectChanges();
    }
}
