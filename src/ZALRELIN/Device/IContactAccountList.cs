/*
 * Declares the read-syncable collection of contact accounts, indexed by position and found by
 * account name.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactAccountList : System.Collections.Generic.ICollection<IContactAccount>, IMobileReadSync
    {
        IContactAccount this[int index] { get; }
        IContactAccount Find(string accountName);
    }
}
