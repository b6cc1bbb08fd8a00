/*
 * Holds the action and thumbnail enums and the query packets that change images, videos and audio.
 * Each query wraps one node under a namespace named after its media kind. The file also holds the
 * image reply and the image node model.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using AndroidApps;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// 媒体操作的类型
    /// </summary>
    public enum MediaAction
    {
        /// <summary>
        /// 添加
        /// </summary>
        add,
        /// <summary>
        /// 删除
        /// </summary>
        delete,
        /// <summary>
        /// 移动
        /// </summary>
        move,
        /// <summary>
        /// OthersOperator sends length and root with its deviceinfo queries.
        /// </summary>
        storageinfo,
        length,
        restore,
        backup,
        root,
        /// <summary>
        /// The rest are named by the requests that send them.
        /// </summary>
        remove,
        update,
        read,
        sync,
        prop,
        exist,
        smsapp,
        app2sd,
        thumbnail,
        hangup,
        none,
    }

    /// <summary>
    /// 缩略图类型
    /// </summary>
    public enum ThumbnailType
    {
        /// <summary>
        /// Image and image differ only in case; XmlSerializer writes names as declared, so they
        /// reach the device as different values.
        /// </summary>
        Image,
        Media,
        image,
        video,
        audio,
        none
    }

    #region Images Media
    public class ImageQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("image")]
        public ImageNode item;
        public ImageQuery(MediaAction action, ImageNode item)
            : base("image")
        {
            this.action = action;
            this.item = item;
        }
    }

    public class ImageResponse : IQResponse
    {
        /// <summary>
        /// Every image element in the reply is read into this array.
        /// </summary>
        [XmlElement("image")]
        public ImageNode[] items;
    }

    [XmlRoot("image")]
    public class ImageNode
    {
        [XmlAttribute("id")]
        public int id;
        public string path;
        public string name;
        [DefaultValue(0)]
        public long size;
        public MediaFolderNode folder;
        public ImageOrientation orientation;
        /// <summary>
        /// XmlIgnore keeps storeMedia out of the XML, so it exists only on the local side.
        /// </summary>
        [XmlIgnore]
        public StorageMedium storeMedia;
        /// <summary>
        /// addtime and lastmodified are omitted from the XML when they are 0.
        /// </summary>
        [DefaultValue(0)]
        [XmlElement("addtime")]
        public long addtime;
        [DefaultValue(0)]
        public long lastmodified;
    }
    #endregion

    #region Videos Media
    public class VideoQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("video")]
        public VideoNode item;
        public VideoQuery(MediaAction action, VideoNode item)
            : base("video")
        {
            this.action = action;
            this.item = item;
        }
    }
    #endregion

    #region Audio Media
    public class AudioQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("audio")]
        public AudioNode items;
        public AudioQuery(MediaAction action, AudioNode items)
            : base("audio")
        {
            this.action = action;
            this.items = items;
        }
    }
    #endregion
}
