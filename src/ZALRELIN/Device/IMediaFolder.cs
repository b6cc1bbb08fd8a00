/*
 * Describes a device folder of media with its title, path, category and attributes. Unlike the
 * IMedia version, its GetThumbnail takes no userState argument beside the completion handler.
 */
using A;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
  public interface IMediaFolder : IObjectIdKeyDataItem, IDataItem, IMobileItemSync
  {
    string Title { get; set; }

    string Path { get; }

    FolderCategory Category { get; }

    FolderAttributes Attributes { get; }

    IAsyncTask GetThumbnail(Stream destStream, Size resolution, SyncCompletedHandler completed);
  }
}
