/*
 * Declares the syncable collection of calendars, created with an argument-free Add and found by
 * integer Id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICalendarList : System.Collections.ICollection, IMobileListSync
    {
        ICalendar this[int index] { get; }
        ICalendar Add();
        void Clear();
        bool Remove(ICalendar value);
        void RemoveAt(int index);
        ICalendar Find(int id);
    }
}
