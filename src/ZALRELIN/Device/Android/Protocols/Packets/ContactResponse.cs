/*
 * Defines the contact record as the device sends and receives it: a response of repeated "contact"
 * elements, the ContactNode with scalar name fields and wrapped lists of sub-items, and the item
 * types for numbers, groups, addresses, organizations and plain text entries. Every node and
 * sub-item derives from DataSubNode, so each carries id, oldid and state attributes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class ContactResponse : IQResponse
    {
        private const string xmlKey = "contact";
        [XmlElement("contact")]
        public ContactNode[] items;

        [XmlRoot("contact")]
        public class ContactNode : DataSubNode
        {
            [XmlAttribute]
            public string sourceid;
            /// <summary>
            /// Zero-default fields such as contactid, nameid, version, dirty and stared are left
            /// out of the XML when zero by a serializer that honours DefaultValue.
            /// </summary>
            [DefaultValue(0)]
            public int contactid;
            [XmlKey, DefaultValue(0)]
            public int nameid;
            [DefaultValue(0)]
            public int version;
            
            public string accountname;
            public string accounttype;
            public string name;
            public string familyname;
            public string givenname;
            public string middlename;
            public string prefix;
            public string suffix;
            public string phoneticfamily;
            public string phoneticmiddle;
            public string phoneticgiven;
            public string ringtone;
            public string icondata;
            public string icon;
            [DefaultValue(0)]
            public int dirty;
            [DefaultValue(0)]
            public int stared;

            /// <summary>
            /// Each list is wrapped in its own element named for its kind, with one "item" child
            /// per entry, e.g. a number element holding item elements whose text is the value and
            /// whose attributes include name and primary.
            /// </summary>
            [XmlArray("number"), XmlArrayItem(ElementName = "item")]
            public TextItem[] numbers;
            [XmlArray("email"), XmlArrayItem(ElementName = "item")]
            public TextItem[] emails;
            [XmlArray(ElementName = "im"), XmlArrayItem(ElementName = "item")]
            public TextItem[] ims;
            [XmlArray(ElementName = "groups"), XmlArrayItem(ElementName = "item")]
            public GroupItem[] groups;
            [XmlArray(ElementName = "address"), XmlArrayItem(ElementName = "item")]
            public AddressItem[] addresses;
            [XmlArray(ElementName = "organization"), XmlArrayItem(ElementName = "item")]
            public OrganizationItem[] organizations;
            /// <summary>
            /// Nicknames, websites and notes use NamelessItem, whose entry is only text, while
            /// dates and sip reuse TextItem with its name and primary attributes.
            /// </summary>
            [XmlArray(ElementName = "nickname"), XmlArrayItem(ElementName = "item")]
            public NamelessItem[] nicknames;
            [XmlArray(ElementName = "website"), XmlArrayItem(ElementName = "item")]
            public NamelessItem[] websites;
            [XmlArray(ElementName = "note"), XmlArrayItem(ElementName = "item")]
            public NamelessItem[] notes;
            [XmlArray(ElementName = "date"), XmlArrayItem(ElementName = "item")]
            public TextItem[] dates;
            [XmlArray(ElementName = "sip"), XmlArrayItem(ElementName = "item")]
            public TextItem[] sip;
        }

        /// <summary>
        /// Group membership entry whose element text is the group id.
        /// </summary>
        public class GroupItem : DataSubNode
        {
            [XmlText]
            public int groupid;
        }

        /// <summary>
        /// Address entry: name is an attribute and each address part is a child element.
        /// </summary>
        public class AddressItem : DataSubNode
        {
            [XmlAttribute]
            public string name;
            public string address;
            public string street;
            public string city;
            public string province;
            public string country;
            public string postcode;
            public string pobox;
            public string neighborhood;
        }

        [XmlRoot("item")]
        public class NamelessItem : DataSubNode
        {
            [XmlText]
            public string value;
        }

        [XmlRoot("item")]
        public class TextItem : DataSubNode
        {
            [XmlAttribute]
            public string name;
            [XmlText]
            public string value;
            /// <summary>
            /// primary has no DefaultValue, so it is written even when zero.
            /// </summary>
            [XmlAttribute]
            public int primary;
        }

        public class OrganizationItem : DataSubNode
        {
            [XmlAttribute]
            public string name;
            public string company;
            public string title;
            public string department;
            public string jobdescription;
            public string symbol;
            public string phoneticname;
            public string officelocation;
        }
    }

    /// <summary>
    /// id, oldid and state are all attributes; state is left out when None and oldid when zero.
    /// </summary>
    public class DataSubNode
    {
        [XmlAttribute, XmlKey]
        public int id;
        /// <summary>
        /// 编辑对象原始ID
        /// </summary>
        [XmlAttribute, DefaultValue(0)]
        public int oldid;
        [XmlAttribute, DefaultValue(DataUpdateState.None)]
        public DataUpdateState state;
    }
}
