/*
 * Wire types for calendar events: a response of repeated "event" elements, the event record, and
 * its attendee and reminder entries. Recurrence lives in two XmlIgnore fields, repeat and
 * repeatuntiltime, which reach the XML only through the rrule property. Its getter builds an
 * iCalendar-style RRULE string from them and starttime, and its setter parses such a string back.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using AndroidApps;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class CalendarEventResponse : IQResponse
    {
        [XmlElement("event")]
        public CalendarEventNode[] items;
    }

    [XmlRoot("event")]
    public class CalendarEventNode
    {
        [XmlAttribute]
        public int id;
        /// <summary>
        /// 编辑对象原始ID
        /// </summary>
        [XmlAttribute,DefaultValue(0)]
        public int oldid;
        public string name;
        /// <summary>
        /// rrule takes the weekday and month day from this value for weekly, monthly and yearly
        /// rules, so changing it changes the generated rule.
        /// </summary>
        [DefaultValue(0)]
        public long starttime;
        [DefaultValue(0)]
        public long endtime;
        public string place;
        public string desc;
        public string timezone;
        [XmlIgnore]
        public EventRepeatType repeat;
        /// <summary>
        /// DateTime.MinValue means no end, and rrule then writes no UNTIL part.
        /// </summary>
        [XmlIgnore]
        public DateTime repeatuntiltime;
        public string accountname;
        public string accounttype;
        [DefaultValue(0)]
        public int calendarid;
        public string calendarname;
        [DefaultValue(0)]
        public int allday;
        [DefaultValue(0)]
        public int hasalarm;
        [DefaultValue(EventStatus.Tentative)]
        public EventStatus status;
        [DefaultValue(0)]
        public int visibility;
        public string duration;
        [DefaultValue(0)]
        public int transparency;
        [XmlArray("attendees"), XmlArrayItem("item")]
        public CalendarAttendeeNode[] attendees;
        [XmlArray("reminder"), XmlArrayItem("item")]
        public CalendarReminderNode[] reminders;

        public string rrule
        {
            get
            {
                // UNTIL, with its own trailing semicolon, follows FREQ in every rule; T and Z in
                // the format are literal characters.
                var untilstr = repeatuntiltime != DateTime.MinValue ?
                    string.Format("UNTIL={0};", repeatuntiltime.ToString("yyyyMMddTHHmmssZ")) : string.Empty;
                var date = ConvertHelper.FromUnixSeconds(starttime);
                var daystr = string.Empty;
                switch (date.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        daystr = "MO"; break;
                    case DayOfWeek.Tuesday:
                        daystr = "TU"; break;
                    case DayOfWeek.Wednesday:
                        daystr = "WE";break;
                    case DayOfWeek.Thursday:
                        daystr = "TH";break;
                    case DayOfWeek.Friday:
                        daystr = "FR";break;
                    case DayOfWeek.Saturday:
                        daystr = "SA";break;
                    case DayOfWeek.Sunday:
                        daystr = "SU";break;
                }
                const string wkststr = "WKST=SU";
                switch (repeat)
                {
                    // A one-off event has no rule; a null return leaves the rrule element out.
                    case EventRepeatType.once:     return null;
                    case EventRepeatType.everyDay: return "FREQ=DAILY;" + untilstr + wkststr;
                    case EventRepeatType.everyWorkingDay: 
                        return "FREQ=WEEKLY;" + untilstr + wkststr + ";BYDAY=MO,TU,WE,TH,FR";
                    case EventRepeatType.everyWeek:
                        return "FREQ=WEEKLY;" + untilstr + wkststr + ";BYDAY=" + daystr;
                    case EventRepeatType.every2Week:
                        // INTERVAL comes after UNTIL; with no end and a Monday start this yields
                        // FREQ=WEEKLY;INTERVAL=2;WKST=SU;BYDAY=MO.
                        return "FREQ=WEEKLY;"+ untilstr +"INTERVAL=2;" + wkststr + ";BYDAY=" + daystr;
                    case EventRepeatType.everyMonthWeek:
                        // Ordinal week of the month, the ceiling of Day/7: day 14 gives 2+0 = 2,
                        // day 15 gives 2+1 = 3, so a Tuesday the 15th yields BYDAY=3TU.
                        var num = (date.Day / 7) + ((date.Day % 7) <= 0 ? 0 : 1);
                        return "FREQ=MONTHLY;" + untilstr + wkststr + ";BYDAY=" + num + daystr;
                    case EventRepeatType.everyMonth:
                        return "FREQ=MONTHLY;"+untilstr+wkststr+";BYMONTHDAY="+ date.Day;
                    case EventRepeatType.everyYear:
                        // A start converting to 15 March with no end gives
                        // FREQ=YEARLY;WKST=SU;BYMONTHDAY=15;BYMONTH=3.
                        return "FREQ=YEARLY;" + untilstr + wkststr + string.Format(";BYMONTHDAY={0};BYMONTH={1}", date.Day, date.Month);
                    default: return null;
                }
            }
            set
            {
                // Reset first so that a null, empty or unrecognised rule leaves the event as once;
                // repeatuntiltime is not reset and keeps its old value unless an UNTIL part is
                // present.
                repeat = EventRepeatType.once;
                if(value != null)
                {
                    var keys = value.Split(';');
                    const string freqKey = "FREQ=";
                    const string untilKey = "UNTIL=";
                    const string intervalKey = "INTERVAL=";
                    const string bydayKey = "BYDAY=";
                    string freq = null;
                    string interval = null;
                    string byday = null;
                    foreach(var key in keys)
                    {
                        // Parts match by prefix in any order; others such as WKST are ignored, and
                        // a repeated part overwrites the earlier one.
                        if(key.StartsWith(freqKey)) freq = key.Substring(freqKey.Length);
                        else if(key.StartsWith(untilKey))
                        {
                            var untildate = key.Substring(untilKey.Length);
                            // An UNTIL with a time part uses the full form, otherwise the
                            // date-only form; ParseExact throws a FormatException for any other
                            // shape.
                            if(untildate.Contains("T"))
                                repeatuntiltime = DateTime.ParseExact(untildate, "yyyyMMddTHHmmssZ", null);
                            else
                                repeatuntiltime = DateTime.ParseExact(untildate, "yyyyMMdd", null);
                        }
                        else if(key.StartsWith(intervalKey)) interval = key.Substring(intervalKey.Length);
                        else if(key.StartsWith(bydayKey)) byday = key.Substring(bydayKey.Length);
                    }
                    const string dailyk = "DAILY";
                    const string weeklyk = "WEEKLY";
                    const string monthlyk = "MONTHLY";
                    const string yearlyk = "YEARLY";
                    // DAILY and YEARLY map directly; MONTHLY becomes everyMonthWeek when any BYDAY
                    // part was seen and everyMonth otherwise, and the day value is dropped because
                    // the getter rebuilds it from starttime; any other FREQ stays once.
                    if(dailyk.Equals(freq)) repeat = EventRepeatType.everyDay;
                    else if(weeklyk.Equals(freq))
                    {
                        const string workingk = "MO,TU,WE,TH,FR";
                        // Only the exact weekday list maps to working days; any other weekly rule
                        // with an INTERVAL part, whatever its value, becomes every2Week, and one
                        // without becomes everyWeek.
                        if(workingk.Equals(byday))  repeat = EventRepeatType.everyWorkingDay;
                        else repeat = interval != null ? EventRepeatType.every2Week : EventRepeatType.everyWeek;
                    }
                    else if(monthlyk.Equals(freq))
                        repeat = byday == null ? EventRepeatType.everyMonth : EventRepeatType.everyMonthWeek;
                    else if(yearlyk.Equals(freq)) repeat = EventRepeatType.everyYear;
                }
            }
        }
    }

    public class CalendarAttendeeNode : DataSubNode
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string email;
    }

    /// <summary>
    /// Reminder entry whose element text is the minutes value; id, oldid and state come from
    /// DataSubNode as attributes.
    /// </summary>
    public class CalendarReminderNode : DataSubNode
    {
        [XmlText]
        public long minutes;
    }
}
