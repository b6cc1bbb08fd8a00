/*
 * Declares a contact's IM address list. Entries are added by label name or label Id together with
 * a value, and found by integer Id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactIMPropertyList : System.Collections.Generic.IList<IContactIMProperty>
    {
        IContactIMProperty Add(string name, string value);
        IContactIMProperty Add(int labelId, string value);
        IContactIMProperty Find(int id);
        void RejectChanges();
    }
}
