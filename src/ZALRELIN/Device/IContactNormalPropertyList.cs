/*
 * Declares the list type shared by a contact's Emails, PhoneNumbers, Websites and Sips. Entries
 * are added by label name or label Id together with a value.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactNormalPropertyList : System.Collections.Generic.IList<IContactNormalProperty>
    {
        IContactNormalProperty Add(string name, string value);
        IContactNormalProperty Add(int labelId, string value);
        IContactNormalProperty Find(int id);
        void RejectChanges();
    }
}
