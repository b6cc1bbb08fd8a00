/*
 * Declares one attachment with its type, MIME type, location, file name and value. Its content can
 * be read through a stream or as a thumbnail image.
 */
using System;
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IAttachment : IDataItem
    {
        object Id { get; }
        AttachmentType Type { get; }
        string MimeType { get; }
        string Location { get; }
        string FileName { get; }
        string Value { get; }
        Stream GetStreamAccessor();
        Image GetThumbnilImage();
    }
}
