/*
 * Builds SMS message bodies. SmsMsgBody sets ns to sms, sets the recipient, and places the text as
 * the bare text of a nested content element. ReceiveSmsMsgBody reuses the response node for
 * incoming messages.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class SmsMsgBody : MsgBody
    {
        public SmsNode sms;

        public SmsMsgBody(string to, string content)
        {
            ns = "sms";
            this.to = to;
            // SmsNode and ContentNode are structs, so this nested assignment needs no allocation.
            this.sms.content.value = content;
        }

        public struct SmsNode
        {
            public ContentNode content;

            public struct ContentNode
            {
                [XmlText]
                public string value;
            }
        }
    }

    public class ReceiveSmsMsgBody : MsgBody
    {
        public SmsResponse.SmsNode sms;
    }
}
