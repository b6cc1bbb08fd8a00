using System.ComponentModel;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// Unlike AudioNode it has no XmlRoot, so standalone serialization would use the class name.
    /// </summary>
    public class VideoNode
    {
        /// <summary>
        /// int：视频的id
        /// </summary>
        [XmlAttribute("id")]
        public int id;
        public string name;
        public string path;
        /// <summary>
        /// 视频播放的时间
        /// </summary>
        [DefaultValue(0D)]
        public double duration;
        /// <summary>
        /// 添加时间
        /// </summary>
        [DefaultValue(0)]
        [XmlElement("addtime")]
        public long addtime;
        /// <summary>
        /// 上次修订的时间
        /// </summary>
        [DefaultValue(0)]
        public long lastmodified;
        /// <summary>
        /// 视频所属的目录
        /// </summary>
        public MediaFolderNode folder;
        /// <summary>
        /// 长宽像素
        /// </summary>
        public string resolution;
        /// <summary>
        /// 视频的存储大小
        /// </summary>
        [DefaultValue(0)]
        public long size;
    }
}
