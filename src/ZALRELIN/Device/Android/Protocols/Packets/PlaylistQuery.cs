/*
 * Sends a change to one playlist under the playlist namespace with a MediaAction, reusing the
 * reply's playlist model as the playlist element.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// IQ  Packet - 播放列表请求
    /// </summary>
    public class PlaylistQuery : IQQuery
    {
        public MediaAction action;

        [XmlElement("playlist")]
        public PlaylistResponse.PlaylistNode item;

        public PlaylistQuery(MediaAction action, PlaylistResponse.PlaylistNode item)
            : base("playlist")
        {
            this.action = action;
            this.item = item;
        }
    }
}
