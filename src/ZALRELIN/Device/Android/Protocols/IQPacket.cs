/*
 * Serializes an IQ request envelope to XML: an "iq" element whose type attribute holds the enum
 * name, with the query nested as a child only for get and set packets.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    using System.Xml;
    using System.Xml.Serialization;

    using ZALRELIN.Device;
    using ZALRELIN.Serialization;
    using ZALRELIN.Device.Android.Protocols.Packets;

    [XmlRoot("iq")]
    public class IQPacket : Packet
    {
        private IQPacketType iqType;
        private IQQuery query;

        public IQPacket(ZALRELIN.Device.Android.Protocols.Packets.IQPacketType iqtype, IQQuery query)
            : base()
        {
            this.query = query;
            this.iqType = iqtype;
        }

        public IQPacketType IQType
        {
            get
            {
                return iqType;
            }
            set
            {
                this.iqType = value;
            }
        }

        public IQQuery Query
        {
            get
            {
                return this.query;
            }
        }

        public override string NodeName
        {
            get { return "iq"; }
        }

        /// <summary>
        /// Base attributes are written first. The query is then serialized into a new child
        /// element, and the query's own Save fills that same child, so serializer-written and
        /// hand-written content end up together. Other packet types get no query child.
        /// </summary>
        public override void Save(XmlElement Node)
        {
            base.Save(Node);

            XmlUtils.SetXmlNodeAttribute(Node, "type", iqType.ToString());

            switch (iqType)
            {
                case IQPacketType.get:
                case IQPacketType.set:
                    if (query != null)
                    {
                        SimpleXmlSerializer sz = new SimpleXmlSerializer();
                        XmlElement child = sz.SerializeToNewChild(Node, query);
                        this.query.Save(child);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
