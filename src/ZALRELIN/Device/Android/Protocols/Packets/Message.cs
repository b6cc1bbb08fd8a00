namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// Battery fields arrive inside a &lt;batteryinfo&gt; element, not under the field name item.
    /// </summary>
    public class BatteryNotifyMsgBody : MsgBody
    {
        [System.Xml.Serialization.XmlElement("batteryinfo")]
        public BatteryInfoNode item;

        public class BatteryInfoNode
        {
            public string batterylevel;

            public int batterystate;

            public int batterystatus;
        }
    }

    public class StatisticsNotifyMsgBody : MsgBody
    {
        public int recommend;
    }

    /// <summary>
    /// This class represents notify message for device ring tone info
    /// </summary>
    public class RingtonePack
    {
        /// <summary>
        /// The device ring tone id
        /// </summary>
        public int id;

        /// <summary>
        /// The device ring tone type
        /// </summary>
        public RingTonetype type;

        /// <summary>
        /// The device ring tone path
        /// </summary>
        public string path;

        /// <summary>
        /// The device ring tone name
        /// </summary>
        public string name;
    }

    /// <summary>
    /// Shares all fields with RingtonePack. Only the XML root differs, sysringtone here and
    /// userringtone below, which is what separates system from user ringtones.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("sysringtone")]
    public class SystemRingtonePack : RingtonePack
    {
    }

    [System.Xml.Serialization.XmlRoot("userringtone")]
    public class UserRingtonePack : RingtonePack
    {
    }
}
