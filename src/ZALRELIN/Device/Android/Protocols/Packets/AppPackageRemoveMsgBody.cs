/*
 * Counterpart of the add body: a single "packageremove" element holding one name field.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class AppPackageRemoveMsgBody : MsgBody
    {
        [XmlElement("packageremove")]
        public PackageRemoveNode item;

        public class PackageRemoveNode
        {
            public string name;
        }
    }
}
