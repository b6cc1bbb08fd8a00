/*
 * Calendar list response and the calendar record it repeats; id and oldid are attributes, and
 * oldid is left out when zero.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class CalendarResponse : IQResponse
    {
        [XmlElement("calendar")]
        public CalendarNode[] items;
    }

    public class CalendarNode
    {
        [XmlAttribute]
        public int id;
        /// <summary>
        /// 编辑对象原始ID
        /// </summary>
        [XmlAttribute,DefaultValue(0)]
        public int oldid;    
        public string calendarname;
        public string accountname;
        public string accounttype;
    }
}
