/*
 * Message body element: ns, from and to travel as attributes, and the element's text becomes Text.
 */
using System.Xml.Serialization;
using System.Xml;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [XmlRoot("body")]
    public class MsgBody
    {
        [XmlAttribute]
        public string ns;
        [XmlAttribute]
        public string from;
        [XmlAttribute]
        public string to;
        [XmlText]
        public string Text;
    }
}
