/*
 * Message body with a single "packageadd" element holding one name field.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class AppPackageAddMsgBody : MsgBody
    {
        [XmlElement("packageadd")]
        public PackageAddNode item;

        public class PackageAddNode
        {
            public string name;
        }
    }
}
