using System;
using System.Drawing;
using System.Xml;
using A;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// What a device's music or videos are converted to when it can't play a file: H.264/AAC in mp4
    /// for videos, mp3 for Android music and AAC in m4a for iOS music. FourCC codes hold their first
    /// character in the low byte, as the converter engine reads them.
    /// </summary>
    public class EPEncodeParams : IEncodeParams
    {
        public static IEncodeParams Build(Size screenSize, MediaType mediaType, DevicePlatform platform)
        {
            if (mediaType == MediaType.Audio)
                return BuildAudioEncodeParams(platform);

            EPEncodeParams p = new EPEncodeParams();
            p.FormatExt = "mp4";
            p.FileFourCC = FourCC("mp4 ");
            p.VideoEncoder = FourCC("H264");
            // The picture fits the screen turned landscape; an unknown screen keeps the source size.
            p.KeepOriginalResolution = screenSize.IsEmpty;
            p.VideoWidth = Math.Max(screenSize.Width, screenSize.Height);
            p.VideoHeight = Math.Min(screenSize.Width, screenSize.Height);
            p.ResizeStyle = EPVideoResizeStyle.KeepScale;
            p.FrameRate = 30;
            p.VideoBitrate = 1500000;
            p.AudioEncoder = FourCC("mp4a");
            p.AudioBitrate = 128000;
            p.SampleRate = 44100;
            p.Channel = 2;
            return p;
        }

        public static IEncodeParams BuildAudioEncodeParams(DevicePlatform platform)
        {
            EPEncodeParams p = new EPEncodeParams();
            bool iOS = platform == DevicePlatform.iOS;
            p.FormatExt = iOS ? "m4a" : "mp3";
            p.FileFourCC = FourCC(iOS ? "m4a " : "mp3 ");
            p.AudioEncoder = FourCC(iOS ? "mp4a" : "mp3 ");
            p.AudioBitrate = 128000;
            p.SampleRate = 44100;
            p.Channel = 2;
            return p;
        }

        private static uint FourCC(string code)
        {
            return (uint)(code[0] | code[1] << 8 | code[2] << 16 | code[3] << 24);
        }

        public string FormatExt { get; set; }
        public uint FileFourCC { get; set; }
        public uint VideoEncoder { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public double FrameRate { get; set; }
        public int VideoBitrate { get; set; }
        public EPVideoResizeStyle ResizeStyle { get; set; }
        public EPVideoInterpolationStyle Interpolation { get; set; }
        public EPTVNorm TVNorm { get; set; }
        public EPMPEGFormat MPEGFormat { get; set; }
        public bool VideoVBR { get; set; }
        public bool KeepOriginalResolution { get; set; }
        public uint AudioEncoder { get; set; }
        public int AudioBitrate { get; set; }
        public int SampleRate { get; set; }
        public int Channel { get; set; }
        public bool AudioVBR { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public void SaveToXml(XmlElement node)
        {
            foreach (System.Reflection.PropertyInfo property in typeof(EPEncodeParams).GetProperties())
                node.SetAttribute(property.Name, Convert.ToString(property.GetValue(this, null), System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
