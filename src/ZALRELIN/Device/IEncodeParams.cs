/*
 * Declares a cloneable set of media encoding options. Video options cover container extension and
 * FourCC, encoder, size, frame rate and bitrate, plus resize, interpolation, TV norm and MPEG
 * format. Audio options cover encoder, bitrate, sample rate and channels. SaveToXml writes the
 * whole set into an XML element.
 */
using System;
using System.Xml;

namespace ZALRELIN.Device
{
    public interface IEncodeParams : ICloneable
    {
        string FormatExt { get; set; }

        uint FileFourCC { get; set; }

        uint VideoEncoder { get; set; }

        int VideoWidth { get; set; }

        int VideoHeight { get; set; }

        double FrameRate { get; set; }

        int VideoBitrate { get; set; }

        EPVideoResizeStyle ResizeStyle { get; set; }

        EPVideoInterpolationStyle Interpolation { get; set; }

        EPTVNorm TVNorm { get; set; }

        EPMPEGFormat MPEGFormat { get; set; }

        bool VideoVBR { get; set; }

        bool KeepOriginalResolution { get; set; }

        uint AudioEncoder { get; set; }

        int AudioBitrate { get; set; }

        int SampleRate { get; set; }
        int Channel { get; set; }

        bool AudioVBR{get; set;}

        void SaveToXml(XmlElement node);
    }

}
