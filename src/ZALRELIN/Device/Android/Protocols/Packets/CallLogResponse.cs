/*
 * Call log response with repeated "calllog" elements, plus the call log record; id and oldid are
 * attributes, while duration, time and type are child elements.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class CallLogResponse : IQResponse
    {
        [XmlElement("calllog")]
        public CallLogNode[] items;
    }

    public class CallLogNode
    {
        /// <summary>
        /// 通话记录ID，修改删除时使用
        /// </summary>
        [XmlAttribute]
        public int id;
        /// <summary>
        /// 编辑对象原始ID
        /// </summary>
        [XmlAttribute,DefaultValue(0)]
        public int oldid;
        public string name;
        public string number;
        public long duration;
        public long time;
        public CallLogType type;
        public int contactid;
    }
}
