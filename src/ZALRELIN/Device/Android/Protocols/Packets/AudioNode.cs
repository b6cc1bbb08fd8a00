/*
 * XML model of one audio entry, serialized as an audio element with id as an attribute and the
 * other fields as child elements.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [XmlRoot("audio")]
    public class AudioNode
    {
        [XmlAttribute("id")]
        public int id;
        public string name;
        public string path;
        /// <summary>
        /// XmlSerializer leaves out a member whose value equals its DefaultValue, so a zero size,
        /// duration, addtime, lastmodified or year is not written.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public long size;
        [System.ComponentModel.DefaultValue(0D)]
        public double duration;
        /// <summary>
        /// 添加时间
        /// </summary>
        [XmlElement("addtime"), System.ComponentModel.DefaultValue(0)]
        public long addtime;
        /// <summary>
        /// 上次修订的时间
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public long lastmodified;
        public MediaCategoryNode album;
        /// <summary>
        /// 艺术家
        /// </summary>
        public MediaCategoryNode artist;
        /// <summary>
        /// 类型
        /// </summary>
        public MediaCategoryNode genre;
        /// <summary>
        /// 专辑发行年份
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public int year;
    }
}
