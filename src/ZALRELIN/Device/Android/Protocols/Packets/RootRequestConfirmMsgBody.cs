/*
 * Message body with one "confirmonphone" element whose type child holds a RootRequestConfirmType
 * value.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class RootRequestConfirmMsgBody : MsgBody
    {
        [XmlElement("confirmonphone")]
        public RootRequestConfirmNode item;

        public class RootRequestConfirmNode
        {
            public RootRequestConfirmType type;
        }
    }
}
