/*
 * XML shapes for sound, date-time and display settings. The sound setting can be read and also
 * sent back with a MediaAction, while the other two are reply models only.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class SoundSettingResponse : IQResponse
    {
        [XmlElement("soundsetting")]
        public SoundSettingNode soundsetting;
    }

    public class SoundSettingQuery : IQQuery
    {
        public MediaAction action;
        /// <summary>
        /// The same node type serves both this query and SoundSettingResponse.
        /// </summary>
        public SoundSettingNode soundsetting;
        public SoundSettingQuery(MediaAction action, SoundSettingNode node)
            : base("soundsetting")
        {
            this.soundsetting = node;
            this.action = action;
        }
    }

    public class SoundSettingNode
    {
        public string smsringtone;
        public string alarmringtone;
        public string callringtone;
        /// <summary>
        /// The four XmlIgnore fields are never serialized, so only the three ringtone strings
        /// travel in either direction.
        /// </summary>
        [XmlIgnore]
        public bool slient;
        [XmlIgnore]
        public int ringervol;
        [XmlIgnore]
        public int mediavol;
        [XmlIgnore]
        public bool callvibrate;

    }

    public class DatetimeSettingResponse : IQResponse
    {
        public DatetimeSettingNode datetimesetting;

        public class DatetimeSettingNode
        {
            /// <summary>
            /// dateformat uses the DateTimeSettingFormat enum and is written by member name.
            /// </summary>
            public DateTimeSettingFormat dateformat;
            public long date;
            public long time;
            public bool networktime;
        }
    }

    public class DisplaySettingResponse : IQResponse
    {
        public DisplaySettingNode displaysetting;

        public class DisplaySettingNode
        {
            public int brightness;
            public long screentimeout;
        }
    }
}
