/*
 * Declares the reminder collection of a calendar event. Each reminder is created from a minutes
 * value and found by its integer Id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICalendarReminderList : System.Collections.ICollection
    {
        ICalendarReminderItem this[int index] { get; }
        ICalendarReminderItem Add(long minutes);
        void Clear();
        bool Remove(ICalendarReminderItem value);
        void RemoveAt(int index);
        ICalendarReminderItem Find(int id);
    }
}
