/*
 * Declares the attendee collection of a calendar event. Each attendee is created from a name and
 * an email and found by its integer Id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICalendarAttendeeList : System.Collections.ICollection
    {
        ICalendarAttendeeItem this[int index] { get; }
        ICalendarAttendeeItem Add(string name, string email);
        void Clear();
        bool Remove(ICalendarAttendeeItem value);
        void RemoveAt(int index);
        ICalendarAttendeeItem Find(int id);
    }
}
