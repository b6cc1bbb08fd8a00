/*
 * Requests a media scan of one path and models the device's reply, which describes a single
 * scanned media item.
 */
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// 请求广播更新路径下内容
    /// </summary>
    public class MediaScanerQuery : IQQuery
    {
        public Mediascanner mediascanner;

        public MediaScanerQuery(string path)
            : base("mediascanner")
        {
            // Mediascanner is a struct, so the field can be filled without creating it first; it
            // is written as a mediascanner element with a path child.
            mediascanner.path = path;
        }

        public struct Mediascanner
        {
            public string path;
        }
    }

    /// <summary>
    /// 返回广播更新媒体数据库结果
    /// </summary>
    public class MediaScanResponse : IQResponse
    {
        public MediaNode mediascanner;

        public class MediaNode
        {
            public int id;
            public string name;
            public string path;
            /// <summary>
            /// The media kind comes back as free text here, not as an enum.
            /// </summary>
            public string mediatype;
            public long size;
            [System.Xml.Serialization.XmlElement("addtime")]
            public long addtime;
            public long lastmodified;
            public double duration;
            public string resolution;
            public int year;

            public MediaCategoryNode album;
            public MediaCategoryNode artist;
            public MediaCategoryNode genre;
        }
    }
}
