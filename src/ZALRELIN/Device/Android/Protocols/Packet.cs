/*
 * Base packet type holding a packet's id and element name, plus a factory that picks the parsed
 * form from the element name: IQResponsePacket for iq, MsgResponsePacket for msg, and a plain
 * Packet for anything else. Load reads the id attribute and the name, and Save writes the id back.
 */
using System.Xml;
using System.Xml.Serialization;
using ZALRELIN.Serialization;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    public class Packet
    {
        string mId;
        string mNodeName;

        public Packet()
        {
        }

        public string Id
        {
            get { return mId; }
            internal set { mId = value; }
        }

        public virtual string NodeName
        {
            get { return mNodeName; }
        }

        /// <summary>
        /// Names are compared with XmlUtils.SameText. iq is parsed with the base IQResponse type,
        /// so getting a specific response type needs a separate parse.
        /// </summary>
        public static Packet FromXml(XmlElement Node)
        {
            if (XmlUtils.SameText(Node.Name, "iq"))
            {
                return new IQResponsePacket(Node, typeof(IQResponse));
            }
            if (XmlUtils.SameText(Node.Name, "msg"))
            {
                return new MsgResponsePacket(Node, typeof(MsgBody));
            }
            Packet pak = new Packet();
            pak.Load(Node);
            return pak;
        }

        protected virtual void Load(XmlElement Node)
        {
            this.mId = Node.GetAttribute("id");
            this.mNodeName = Node.Name;
        }

        public virtual void Save(XmlElement Node)
        {
            Node.SetAttribute("id", this.mId);
        }
    }
}
