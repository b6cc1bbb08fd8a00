/*
 * Declares the syncable collection of calendar events. Add takes no arguments and returns an event
 * whose settable properties the caller then fills in.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICalendarEventList : System.Collections.ICollection, IMobileListSync
    {
        ICalendarEvent this[int index] { get; }
        ICalendarEvent Add();
        void Clear();
        bool Remove(ICalendarEvent value);
        void RemoveAt(int index);
        ICalendarEvent Find(int id);
    }
}
