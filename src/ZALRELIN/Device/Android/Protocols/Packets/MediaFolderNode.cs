/*
 * Folder model for images and videos: id comes from the id attribute and name from the element's
 * text.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class MediaFolderNode
    {
        /// <summary>
        /// 媒体文件夹ID
        /// </summary>
        [XmlAttribute("id")]
        public int id;

        /// <summary>
        /// 媒体文件夹名称
        /// </summary>
        [XmlText]
        public string name;
    }
}
