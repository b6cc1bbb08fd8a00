/*
 * Declares file system access on the device. It copies files to and from host streams or paths,
 * opens streams, and deletes, renames and moves files. It also queries size, existence, info and
 * MD5, lists directories, makes thumbnails and searches. Long-running calls return an IAsyncTask
 * that reports to a completion handler with user state.
 */
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IFileManager
    {
        IAsyncTask WriteFile(string deviceFile, Stream sourceStream, SyncCompletedHandler completed, object userState);
        IAsyncTask ReadFile(string deviceFile, Stream destStream, SyncCompletedHandler completed, object userState);
        IAsyncTask ReadFile(string deviceFile, string destPath, SyncCompletedHandler completed, object userState);
        /// <summary>
        /// Open returns a Stream directly rather than a task. Access is chosen from
        /// FileStreamAccess: None, Read, ReadWrite or Create.
        /// </summary>
        Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options);

        bool Delete(string path);
        bool Rename(string ExistingFileName, string newFileName);
        IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState);
        long FileSize(string path);

        bool CreateDirectory(string path);
        bool DeleteDirectory(string path, bool recursive);
        bool Exists(string path);
        IDeviceFileInfo GetFileInfo(string path);
        string GetFileMd5(string path);
        IDeviceFileInfo[] GetFiles(string path);
        IDeviceFileInfo[] GetDirectories(string path);
        IDeviceFileInfo[] GetFileAndDirectories(string path);
        bool IsDirectory(string path);
        IAsyncTask GetThumbnail(Stream stream, string path, Size resolution, SyncCompletedHandler completed, object userState);
        /// <summary>
        /// Besides the completion callback, Search takes a SyncPageReadHandler for results
        /// delivered page by page.
        /// </summary>
        IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState);
    }
}
