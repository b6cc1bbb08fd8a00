/*
 * Two ways to send a contact. ContactXmlQuery writes a Contact through that object's own Serialize
 * method, while ContactQuery either carries a ContactResponse.ContactNode as a "contact" element
 * or carries only a page size.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class ContactXmlQuery : IQQuery
    {
        private const string xmlKey = "contact";
        public MediaAction action;
        [XmlIgnore]
        private Contact _item;
        public ContactXmlQuery(MediaAction action, Contact item)
            : base(xmlKey)
        {
            this.action = action;
            _item = item;
        }

        /// <summary>
        /// The base content is written first, then the contact adds its data to the same element;
        /// _item must be non-null before Save runs.
        /// </summary>
        public override void Save(XmlElement node)
        {
            base.Save(node);
            _item.Serialize(node);
        }
    }

    public class ContactQuery : IQQuery
    {
        private const string xmlKey = "contact";
        public MediaAction action;
        [XmlElement("contact")]
        public ContactResponse.ContactNode item;

        public ContactQuery(MediaAction action, int pageSize)
            : base(xmlKey, pageSize)
        {
            this.action = action;
        }

        public ContactQuery(MediaAction action, ContactResponse.ContactNode item)
            : base(xmlKey)
        {
            this.action = action;
            this.item = item;
        }
    }
}
