/*
 * Defines the SMS and thread packets that XmlSerializer writes and reads. Each query passes its
 * element name, sms or thread, to the IQQuery base. The update queries pair a MediaAction with a
 * node type taken from the response classes, so one node shape is used for both sending and
 * receiving. Responses decode repeated sms or thread elements into arrays. DefaultValue attributes
 * make XmlSerializer leave out fields that still hold their default, such as zero or None, when it
 * writes a packet.
 */
using System.ComponentModel;

using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class SmsQuery : IQQuery
    {
        public ThreadNode thread;

        public SmsQuery(int threadId) : base("sms")
        {
            // ThreadNode is a struct held inline, so its id can be set without allocation; the id
            // is written as an attribute of the thread element.
            thread.id = threadId;
        }

        public struct ThreadNode
        {
            [System.Xml.Serialization.XmlAttribute()]
            public int id;
        }
    }

    public class SmsUpdateQuery : IQQuery
    {
        public MediaAction action;

        [System.Xml.Serialization.XmlElement("sms")]
        public SmsResponse.SmsNode sms;

        public SmsUpdateQuery(MediaAction action, SmsResponse.SmsNode item) : base("sms")
        {
            this.action = action;
            this.sms = item;
        }
    }

    public class SmsThreadUpdateQuery : IQQuery
    {
        public MediaAction action;

        [System.Xml.Serialization.XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode thread;

        public SmsThreadUpdateQuery(MediaAction action, SmsThreadResponse.SmsThreadNode thread)
            : base("thread")
        {
            this.action = action;
            this.thread = thread;
        }

        /// <summary>
        /// Asks about one thread with action none and only the id filled in; the other fields stay
        /// at their defaults, and those marked with DefaultValue are left out of the XML.
        /// </summary>
        public SmsThreadUpdateQuery(int threadId) : base("thread")
        {
            this.action = MediaAction.none;
            // SmsThreadNode is a class, so it must be created before its id is set, unlike the
            // ThreadNode struct in SmsQuery.
            this.thread = new SmsThreadResponse.SmsThreadNode();
            this.thread.id = threadId;
        }
    }

    public class SmsThreadQuery : IQQuery
    {
        public MediaAction action;

        [System.Xml.Serialization.XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode thread;

        public SmsThreadQuery(MediaAction action, int threadId) : base("thread")
        {
            this.action = action;
            this.thread = new SmsThreadResponse.SmsThreadNode();
            this.thread.id = threadId;
        }
    }

    public class SmsResponse : IQResponse
    {
        [System.Xml.Serialization.XmlElement("sms")]
        public SmsNode[] items;

        public SmsAction action;

        public class SmsNode : DataSubNode
        {
            [System.Xml.Serialization.XmlElement("number")]
            public string number;

            public int contactid;

            public string name;

            [DefaultValue(0)]
            public int threadid;

            [DefaultValue(0)]
            public long time;

            public string content;

            /// <summary>
            /// Excluded from XML, so smstype never comes from the device and is only ever set in
            /// memory.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public SmsType smstype;

            /// <summary>
            /// When type is None it is not written, so outgoing messages that lack a send state
            /// carry no type element.
            /// </summary>
            [DefaultValue(PacketSmsSendState.None)]
            public PacketSmsSendState type;

            [DefaultValue(0)]
            public int read;

            [DefaultValue(0)]
            public int locked;
        }
    }

    public class SmsThreadResponse : IQResponse
    {
        [System.Xml.Serialization.XmlElement("thread")]
        public SmsThreadNode[] items;

        public class SmsThreadNode
        {
            [System.Xml.Serialization.XmlAttribute("id")]
            public int id;

            /// <summary>
            /// oldid is an attribute on the thread element and is left out when it is 0.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute()]
            [DefaultValue(0)]
            public int oldid;

            [DefaultValue(0)]
            public int msgcount;

            [DefaultValue(0)]
            public int unreadcount;

            public string snippet;

            [DefaultValue(0)]
            public long time;

            /// <summary>
            /// The element name is number, and it maps to one string even though the field is named
            /// numbers.
            /// </summary>
            [System.Xml.Serialization.XmlElement("number")]
            public string numbers;

            [DefaultValue(0)]
            public int read;
        }
    }
}
