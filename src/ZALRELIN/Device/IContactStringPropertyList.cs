/*
 * Declares the list type for nicknames and notes. Entries are added from a value alone, without
 * any label.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactStringPropertyList : System.Collections.Generic.IList<IContactStringProperty>
    {
        IContactStringProperty Add(string value);
        IContactStringProperty Find(int id);
        void RejectChanges();
    }
}
