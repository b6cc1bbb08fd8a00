/*
 * Request body for one calendar: an action plus the given CalendarNode, written as a "calendar"
 * element.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class CalendarQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("calendar")]
        public CalendarNode item;

        public CalendarQuery(MediaAction action, CalendarNode node)
            : base("calendar")
        {
            this.action = action;
            item = node;
        }
    }
}
