/*
 * Declares the syncable contact collection. Contacts are created from given, middle and family
 * names, and found by integer Id or by a number.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactList : System.Collections.Generic.ICollection<IContact>, IMobileListSync
    {
        IContact this[int index] { get; }
        IContact Add(string givenName, string middleName, string familyName);

        void RemoveAt(int index);
        IContact Find(int id);
        IContact FindByNumber(string number);
    }
}
