using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Message collection that syncs as a list and supports lookup by int id. Add takes the message
    /// type, the recipient numbers as one string, and the body.
    /// </summary>
    public interface ISmsItemList : ICollection, IMobileListSync, IEnumerable, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    ISmsItem this[int index] { get; }

    ISmsItem Add(SmsType SmsType, string numbers, string body);

    ISmsItem Find(int id);

    void Clear();

    bool Remove(ISmsItem value);

    void RemoveAt(int index);
  }
}
