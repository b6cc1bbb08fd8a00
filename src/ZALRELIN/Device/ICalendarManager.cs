/*
 * Groups a device's calendars and calendar events and inherits a clear-all operation.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarManager : IMobileClearAll
    {
        ICalendarList Calendars { get; }
        ICalendarEventList Events { get; }
    }
}
