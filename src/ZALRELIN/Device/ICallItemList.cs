/*
 * Declares the syncable call log collection. New entries are built from a number, time, duration
 * and call type, and found by integer Id.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICallItemList : System.Collections.ICollection, IMobileListSync
    {
        ICallItem this[int index] { get; }
        ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype);
        void Clear();
        bool Remove(ICallItem value);
        void RemoveAt(int index);
        ICallItem Find(int id);
    }
}
