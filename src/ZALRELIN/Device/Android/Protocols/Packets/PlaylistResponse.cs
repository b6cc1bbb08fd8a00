/*
 * XML model of the playlist reply: each playlist element becomes a node with id attributes, a name
 * and a list of media members.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Playlist
    /// <summary>
    /// 播放列表回复包
    /// </summary>
    public class PlaylistResponse : IQResponse
    {
        [XmlElement("playlist")]
        public PlaylistNode[] items;

        /// <summary>
        /// 播放列表的模型
        /// </summary>
        public class PlaylistNode
        {
            [XmlAttribute]
            public int id;
            /// <summary>
            /// An oldid of 0 is omitted from the XML.
            /// </summary>
            [DefaultValue(0)]
            [XmlAttribute]
            public int oldid;
            public string name;

            /// <summary>
            /// Written as &lt;members&gt;&lt;item order="1"&gt;42&lt;/item&gt;&lt;/members&gt;,
            /// where each item's text is the media id.
            /// </summary>
            [XmlArrayItem(ElementName = "item")]
            public PlaylistItemNode[] members;
        }
    }
    /// <summary>
    /// 播放列表的成员模型
    /// </summary>
    public class PlaylistItemNode : DataSubNode
    {
        [XmlAttribute]
        public int order;
        [XmlText]
        public int mediaid;
    }
    #endregion
}
