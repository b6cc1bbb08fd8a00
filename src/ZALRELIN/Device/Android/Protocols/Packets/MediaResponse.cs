/*
 * Reply shapes that read every audio or video element of a device response into an array.
 */
using System.Xml.Serialization;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class AudioResponse : IQResponse
    {
        [XmlElement("audio")]
        public AudioNode[] items;
    }

    [XmlRoot("video")]
    public class VideoResponse : IQResponse
    {
        [XmlElement("video")]
        public VideoNode[] items;
    }
}
