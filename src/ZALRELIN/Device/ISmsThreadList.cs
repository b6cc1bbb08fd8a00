using System;
using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Thread collection that syncs as a list. A thread can be added by id alone or with numbers
    /// and a last time, and found by id or by a numbers array; removal works by value or by index.
    /// </summary>
    public interface ISmsThreadList : ICollection, IMobileListSync, IEnumerable, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    ISmsThread this[int index] { get; }

    ISmsThread Add(int id);

    ISmsThread Add(int id, string[] numbers, DateTime lastTime);

    ISmsThread Find(int id);

    ISmsThread Find(string[] numbers);

    void Clear();

    bool Remove(ISmsThread value);

    void RemoveAt(int index);
  }
}
