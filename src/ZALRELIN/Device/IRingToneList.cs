using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Ring tone collection that syncs as a list and supports lookup by int id. Add returns the new
    /// ring tone directly and hands back its asynchronous task through an out parameter, with
    /// completion going to the handler.
    /// </summary>
    public interface IRingToneList : ICollection, IMobileListSync, IEnumerable, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    IRingTone this[int index] { get; }

    IRingTone Add(string name, string path, RingToneTypes type, SyncCompletedHandler completed, out IAsyncTask task);

    void Clear();

    bool Remove(IRingTone value);

    void RemoveAt(int index);

    IRingTone Find(int id);
  }
}
