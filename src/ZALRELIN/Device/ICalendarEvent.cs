/*
 * Declares one calendar event: title, place and times, the repeat rule, the owning account and
 * calendar, status, alarm and visibility. Nested lists hold its reminders and attendees. The event
 * is a tracked data item that syncs on its own.
 */
using System;

namespace ZALRELIN.Device
{
    public interface ICalendarEvent : IDataItem, IMobileItemSync
    {
        int Id { get; }
        string Title { get; set; }
        string Description { get; set; }
        string Place { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        CalendarEventRepeatType Repeat { get; set; }
        /// <summary>
        /// == DateTime.MaxValue means Forever
        /// </summary>
        DateTime RepeatUtilTime { get; set; }
        string AccountName { get; set; }
        string AccountType { get; set; }
        string Invite { get; set; }
        string Notes { get; set; }
        int CalendarId { get; set; }
        string CalendarName { get; set; }
        CalendarEventStatus Status { get; set; }
        bool HasAlarm { get; set; }
        CalendarEventVisibility Visibility { get; set; }
        /// <summary>
        /// Duration is declared separately from StartTime and EndTime, so each of the three can be
        /// set independently.
        /// </summary>
        TimeSpan Duration { get; set; }
        string TimeZone { get; set; }
        bool AllDay { get; set; }
        CalendarEventTransparency IsTransparency { get; set; }
        /// <summary>
        /// Reminders and Attendees have no setter. Their entries are changed only through each
        /// list's own Add and Remove.
        /// </summary>
        ICalendarReminderList Reminders { get; }
        ICalendarAttendeeList Attendees { get; }
    }
}
