/*
 * Declares the syncable collection of contact groups. A group is created from its name and found
 * either by integer Id or by name.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactGroupList : System.Collections.Generic.ICollection<IContactGroup>, IMobileListSync
    {
        IContactGroup this[int index] { get; }
        IContactGroup Add(string name);
        void RemoveAt(int index);
        IContactGroup Find(int id);
        IContactGroup Find(string name);
    }
}
