/*
 * Defines XML response shapes read from the device. A statistics reply holds, under deviceinfo,
 * one count-and-size pair per data category, and a root-power reply carries a single integer under
 * deviceinfo.
 */
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class StatisticsResponse : IQResponse
    {
        public DeviceInfoNode deviceinfo;

        public class DeviceInfoNode
        {
            public StatNode contact;

            public StatNode sms;

            public StatNode installedappinfo;

            public StatNode image;

            public StatNode audio;

            public StatNode video;

            public StatNode allinstalledappinfo;

            /// <summary>
            /// event is a C# keyword, so the field is named events and this attribute keeps the XML
            /// element name event.
            /// </summary>
            [System.Xml.Serialization.XmlElement("event")]
            public StatNode events;

            public StatNode calllog;
        }

        /// <summary>
        /// StatNode is a struct, so a category missing from the reply leaves length and size at
        /// zero rather than null.
        /// </summary>
        public struct StatNode
        {
            public int length;

            public long size;
        }
    }

    public class DaemonRootPowerResponse : IQResponse
    {
        [System.Xml.Serialization.XmlElement("deviceinfo")]
        public DaemonRootNode deviceinfo;

        public class DaemonRootNode
        {
            public int myroot;
        }
    }
}
