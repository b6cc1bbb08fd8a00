/*
 * Declares the syncable collection of attachments, indexed by position and found by the object Id
 * each attachment exposes.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IAttachmentList : System.Collections.ICollection, IMobileListSync
    {
        IAttachment this[int index] { get; }
        IAttachment Find(object id);
        void Clear();
        bool Remove(IAttachment value);
        void RemoveAt(int index);
    }
}
