/*
 * Builds outgoing "msg" elements and parses incoming ones into a type, an optional body and
 * optional error details, then wraps the parsed result for event handlers. On the way out,
 * MsgPacket writes the id through the base Save, then the type attribute, then the body as a new
 * child element when one is set. On the way in, MsgResponsePacket reads the id through the base
 * Load and resolves the type attribute, falling back to error. A notify reply then deserializes
 * its body child into the requested type, and an error reply reads the code and text of its error
 * child. MsgResponseEventArgs either holds a bare state or parses raw XML into a MsgResponsePacket
 * and takes its state. It also exposes an exception, a typed body and a SyncCompletedEventArgs
 * built from that state.
 */
using System;
using ZALRELIN.Serialization;
using System.Xml;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// Outgoing "msg" packet; the type goes in an attribute and the body becomes a child element.
    /// </summary>
    public class MsgPacket : Packet
    {
        /// <summary>
        /// Settable after construction, so Save writes whatever value is current when it runs.
        /// </summary>
        MsgPacketType m_MsgType;
        /// <summary>
        /// May be null, in which case Save writes no child element.
        /// </summary>
        MsgBody m_Body;

        public MsgPacket(MsgPacketType msgType, MsgBody body)
        {
            this.m_MsgType = msgType;
            this.m_Body = body;
        }

        public MsgPacketType MsgType
        {
            get { return m_MsgType; }
            set { m_MsgType = value; }
        }

        public MsgBody Body
        {
            get { return m_Body; }
        }

        public override string NodeName
        {
            get
            {
                return "msg";
            }
        }

        public override void Save(XmlElement Node)
        {
            // Runs first so the id attribute is written before type.
            base.Save(Node);

            // Enum ToString writes the member name, or the numeric value if the value matches no
            // member.
            Node.SetAttribute("type", m_MsgType.ToString());

            if (this.m_Body != null)
            {
                // A new serializer per Save call, so nothing is kept between saves.
                SimpleXmlSerializer serializer = new SimpleXmlSerializer();
                serializer.SerializeToNewChild(Node, this.m_Body);
            }
        }
    }

    /// <summary>
    /// Incoming "msg" packet. Only notify carries a body and only error carries code and text, so
    /// other types leave all three empty.
    /// </summary>
    public class MsgResponsePacket : Packet
    {
        MsgResponseType m_MsgType;
        MsgBody m_Body;
        /// <summary>
        /// Assigned only by the XML constructor, which must set it before Load runs; the state-only
        /// constructor leaves it null.
        /// </summary>
        Type m_BodyType;
        /// <summary>
        /// Stays 0 unless an error reply carries an error child.
        /// </summary>
        int m_ErrorCode;
        string m_ErrorText;

        /// <summary>
        /// Builds a packet without running Load, so its id, body and error fields stay unset.
        /// </summary>
        public MsgResponsePacket(MsgResponseType msgType)
        {
            this.m_MsgType = msgType;
        }

        /// <summary>
        /// Body type is set before Load because Load deserializes into it.
        /// </summary>
        public MsgResponsePacket(XmlElement Node, Type bodyType)
        {
            this.m_BodyType = bodyType;

            this.Load(Node);
        }

        public MsgResponseType MsgType
        {
            get { return m_MsgType; }
        }

        public MsgBody Body
        {
            get { return m_Body; }
        }

        public int ErrorCode
        {
            get { return m_ErrorCode; }
        }

        public string ErrorText
        {
            get { return m_ErrorText; }
        }

        public override string NodeName
        {
            get
            {
                return "msg";
            }
        }

        protected override void Load(XmlElement Node)
        {
            base.Load(Node);

            // As with iq replies, a missing or unparsable type falls back to error.
            string type = Node.GetAttribute("type");

            // GetAttribute returns an empty string for a missing attribute, so absent and empty
            // both reach the else branch.
            if (!string.IsNullOrEmpty(type))
            {
                try
                {
                    // The parse ignores case, so "NOTIFY" gives notify. A numeric string such as
                    // "7" parses without throwing even if no member has that value, and then
                    // neither switch case matches, leaving body and error empty.
                    this.m_MsgType = (MsgResponseType)Enum.Parse(typeof(MsgResponseType), type, true);
                }
                catch (Exception)
                {
                    this.m_MsgType = MsgResponseType.error;
                }
            }
            else
            {
                this.m_MsgType = MsgResponseType.error;
            }

            switch (this.m_MsgType)
            {

                case MsgResponseType.notify:
                    {
                        // A notify with no body child leaves Body null.
                        XmlElement Child = (XmlElement)XmlUtils.FindChildNode(Node, "body");
                        if (Child != null)
                        {
                            SimpleXmlSerializer serializer = new SimpleXmlSerializer();
                            // FromXml passes the base MsgBody here, and GetBody<T> re-parses the
                            // same XML with a derived type.
                            this.m_Body = (MsgBody)serializer.Deserialize(Child, m_BodyType);
                        }
                        break;
                    }
                case MsgResponseType.error:
                    {
                        XmlElement Child = (XmlElement)XmlUtils.FindChildNode(Node, "error");
                        if (Child != null)
                        {
                            // A code attribute that is missing or not numeric becomes 0.
                            this.m_ErrorCode = XmlUtils.StrToIntDef(XmlUtils.GetXmlNodeAttribute(Child, "code"), 0);
                            // InnerText joins all descendant text of the error element.
                            this.m_ErrorText = Child.InnerText;
                        }
                        break;
                    }
            }
        }
    }

    public class MsgResponseEventArgs : EventArgs
    {
        MsgResponsePacket m_Packet;
        XmlElement m_Xml;
        MsgResponseType m_State;
        object m_UserState;

        /// <summary>
        /// Used when there is no XML, so m_Packet and m_Xml stay null and GetBody&lt;T&gt; cannot
        /// be used.
        /// </summary>
        public MsgResponseEventArgs(MsgResponseType state, object userState)
        {
            this.m_State = state;
            this.m_UserState = userState;
        }

        public MsgResponseEventArgs(XmlElement packet, object userState)
        {
            this.m_Xml = packet;
            this.m_UserState = userState;
            if (packet != null)
            {
                // Parses with the base body type; typed access goes through GetBody<T>.
                this.m_Packet = new MsgResponsePacket(packet, typeof(MsgBody));
                this.m_State = m_Packet.MsgType;
            }
            else
            {
                // Null XML counts as an error, and Exception then reports code 0 with the text
                // "error".
                this.m_State = MsgResponseType.error;
            }
        }

        /// <summary>
        /// Only the error state gives an exception; timeout and cancelled give null here, unlike iq
        /// replies.
        /// </summary>
        public Exception Exception
        {
            get
            {
                if (m_State == MsgResponseType.error)
                {
                    if (m_Packet != null)
                    {
                        return new ResponseErrorException(this.m_Packet.ErrorCode, this.m_Packet.ErrorText);
                    }
                    return new ResponseErrorException(0, MsgResponseType.error.ToString());
                }
                return null;
            }
        }

        public object UserState
        {
            get { return this.m_UserState; }
        }

        public MsgResponseType State
        {
            get { return this.m_State; }
        }

        public MsgResponsePacket ResponsePacket
        {
            get
            {
                return m_Packet;
            }
        }

        /// <summary>
        /// Parses the stored XML again as T each call without caching it; throws if built from a
        /// bare state.
        /// </summary>
        public T GetBody<T>() where T : MsgBody
        {
            MsgResponsePacket packet = new MsgResponsePacket(m_Xml, typeof(T));
            return (T)packet.Body;
        }

        public SyncCompletedEventArgs ToSyncCompletedEventArgs(object userState)
        {
            // The default value remains only if State matches none of the four cases, for example
            // an undefined numeric type.
            SyncResult result = default(SyncResult);
            switch (State)
            {
                case MsgResponseType.notify:
                    result = SyncResult.Success;
                    break;
                case MsgResponseType.cancelled:
                    result = SyncResult.Cancelled;
                    break;
                case MsgResponseType.timeout:
                    result = SyncResult.Timeout;
                    break;
                case MsgResponseType.error:
                    result = SyncResult.Failed;
                    break;
            }
            int errorCode = 0;
            string errorText = string.Empty;

            // Only XML-built args have a packet; otherwise the result carries code 0 and empty
            // text, even for the error state.
            if (this.m_Packet != null)
            {
                errorCode = this.m_Packet.ErrorCode;
                errorText = this.m_Packet.ErrorText;
            }

            // The notify state maps to success, as response does for iq replies.
            return new SyncCompletedEventArgs(userState, null, result, errorCode, errorText, null);
        }
    }
}
