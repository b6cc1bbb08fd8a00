/*
 * Contact group wire types: a response with repeated "contactgroup" elements, a query carrying an
 * action and one group node under that same name, and the group record both use.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class ContactGroupResponse : IQResponse
    {
        [XmlElement("contactgroup")]
        public ContactGroupNode[] items;
    }

    public class ContactGroupQuery : IQQuery
    {
        /// <summary>
        /// Passed to the base as the query name; it matches the element name used for item and for
        /// the response.
        /// </summary>
        private const string xmlKey = "contactgroup";
        public MediaAction action;
        [XmlElement("contactgroup")]
        public ContactGroupNode item;

        public ContactGroupQuery(MediaAction action, ContactGroupNode item)
            : base(xmlKey)
        {
            this.action = action;
            this.item = item;
        }
    }

    public class ContactGroupNode
    {
        [XmlAttribute]
        public int id;
        /// <summary>
        /// 编辑对象原始ID
        /// </summary>
        [XmlAttribute,System.ComponentModel.DefaultValue(0)]
        public int oldid;
        public string name;
        public string note;
        public string systemid;
        public string accountname;
        public string accounttype;
        public string sourceid; 
        public int version;
        public int dirty;
    }
}
