/*
 * Describes one media file on the device: its metadata (title, path, size, added and modified
 * times, storage medium, type, flags, category) plus transfer operations. Write, both Read
 * overloads and GetThumbnail each return an IAsyncTask and take a SyncCompletedHandler and a
 * userState. Open gives direct stream access instead, with a chosen access mode and FileOptions.
 */
using A;
using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
  public interface IMedia : IDataItem, IObjectIdKeyDataItem, IMobileItemSync
  {
    string Title { get; set; }

    string Extension { get; }

    string Path { get; }

    long Size { get; }

    DateTime AddedTime { get; }

    DateTime ModifiedTime { get; }

    StorageMedium StoreMedium { get; }

    MediaType MediaType { get; }

    MediaFlags Attributes { get; }

    MediaCategoryType Category { get; }

    IAsyncTask Write(Stream stream, SyncCompletedHandler completed, object userState);

    IAsyncTask Read(Stream destStream, SyncCompletedHandler completed, object userState);

    IAsyncTask Read(string destPath, SyncCompletedHandler completed, object userState);

    IAsyncTask GetThumbnail(Stream destStream, Size resolution, SyncCompletedHandler completed, object userState);

    Stream Open(FileStreamAccess mode, FileOptions options);
  }
}
