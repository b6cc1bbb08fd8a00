/*
 * XML-serializable alarm record with an id, time, enable and vibrate flags, a label and a repeat
 * pattern.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [XmlRoot("alarm")]
    public class AlarmPacket
    {
        public int id;
        public long time;
        public bool enable;
        public bool vibrate;
        public string label;
        public AlarmRepeatType repeat;
    }
}
