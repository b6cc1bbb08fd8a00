/*
 * Category model: id comes from the id attribute and name from the element text, so <artist
 * id="3">A</artist> gives 3 and A.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class MediaCategoryNode
    {
        /// <summary>
        /// 媒体类别ID
        /// </summary>
        [XmlAttribute("id")]
        public int id;

        /// <summary>
        /// 媒体类别名称
        /// </summary>
        [XmlText]
        public string name;
    }
}
