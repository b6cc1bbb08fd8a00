/*
 * Request body for one calendar event: an action plus the given CalendarEventNode, written as an
 * "event" element.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class CalendarEventQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("event")]
        public CalendarEventNode item;

        public CalendarEventQuery(MediaAction action, CalendarEventNode node)
            : base("event")
        {
            this.action = action;
            item = node;
        }
    }
}
