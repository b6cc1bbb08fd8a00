/*
 * Message body with a CallInAction and one "calllog" element holding a number and a name.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class CallInMsgBody : MsgBody
    {
        public CallInAction action;
        [XmlElement("calllog")]
        public CalllogNode item;

        public class CalllogNode
        {
            public string number;
            public string name;
        }
    }
}
