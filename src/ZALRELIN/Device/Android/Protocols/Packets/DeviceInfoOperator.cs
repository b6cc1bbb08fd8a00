/*
 * Holds the deviceinfo request and the XML shapes of several replies and packets: device details,
 * daemon version, account data and wallpaper. Each reply nests its data in one named element
 * inside the IQResponse.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region DeviceInfo
    /// <summary>
    /// 请求设备信息
    /// </summary>
    public class DeviceInfoQuery : IQQuery
    {
        /// <summary>
        /// Serialized as the action element; OthersOperator sends length and root here.
        /// </summary>
        public MediaAction action;
        public DeviceInfoQuery(MediaAction action)
            : base("deviceinfo")
        {
            this.action = action;
        }
    }

    /// <summary>
    /// 设备信息返回包
    /// </summary>
    public class DeviceinfoResponse : IQResponse
    {
        public DeviceInfoNode deviceinfo;

        /// <summary>
        /// 设备信息模型
        /// </summary>
        public class DeviceInfoNode
        {
            public string manufacturer;
            public string brand;
            public string model;
            public string number;
            public string imei;
            public string bootloader;
            /// <summary>
            /// The XML element radio is read into baseband, and operator into carrier, so these C#
            /// names differ from the names on the wire.
            /// </summary>
            [XmlElement("radio")]
            public string baseband;
            [XmlElement("operator")]
            public string carrier;
            public string osversion;
            public int heightpixels;
            public int widthpixels;
            public string locale;
            public string batterylevel;
            public int phoneroot;
            public int myroot;
            public string deviceid;
            public string googleaccount;
            public string processor;
            public string memtotal;
            public string memfree;
        }
    }

    #endregion

    #region Daemon Packet
    /// <summary>
    /// 伴侣版本信息
    /// </summary>
    public class DaemonPacket : IQResponse
    {
        public Daemon daemon;

        /// <summary>
        /// 伴侣信息模型
        /// </summary>
        public class Daemon
        {
            public string versionname;

            public int versioncode;
        }
    }
    #endregion

    #region Account Operator
    /// <summary>
    /// It has no constructor of its own, so the caller fills in the account element.
    /// </summary>
    public class AccountPacket : IQQuery
    {
        public Account account;

        public class Account
        {
            public string name;

            public string type;

            public string sync;

            public string label;
        }
    }
    #endregion

    /// <summary>
    /// Carries a single update string element.
    /// </summary>
    public class WallpaperPacket : IQQuery
    {
        public string update;
    }
}
