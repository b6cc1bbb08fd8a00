/*
 * Declares one installed app on the device. It exposes the app's identity, icon, install and data
 * paths, version, sizes and permissions, plus flags for state and install location. Copying the
 * package out and writing a new one in both run as IAsyncTask operations. Each reports to a
 * completion handler and carries user state. Events signal when a Wi-Fi install or uninstall
 * completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IDeviceAppItem : IDataItem, IMobileItemSync
    {
        string PackageName { get; }
        string DisplayName { get; }
        byte[] IconData { get; }

        string Path { get; }
        string DataPath { get; }

        DateTime AddedTime { get; }
        string Version { get; }
        int VersionCode { get; }

        long Size { get; }
        long CacheSize { get; }
        long DataSize { get; }
        long Memory { get; }

        bool IsSystem { get; }
        /// <summary>
        /// The app's flags (installing, moving...), the same flags as a media item's.
        /// </summary>
        MediaFlags Attributes { get; }
        AppAttributes AppAttributes { get; }
        AppInstallMedia InstallMedia { get; }

        IDictionary<string, string> Permissions { get; }
        event EventHandler WiFiInstallCompleted;
        event EventHandler WiFiUnInstallCompleted;

        IAsyncTask Read(Stream destStream, SyncCompletedHandler completed, object userState);
        IAsyncTask Read(string destPath, SyncCompletedHandler completed, object userState);
        /// <summary>
        /// These Write overloads take the same source, install medium and overwrite arguments as
        /// IAppItemList.Install: either a stream with a destination file name, or a path.
        /// </summary>
        IAsyncTask Write(Stream sourceStream, string destFileName, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, object userState);
        IAsyncTask Write(string path, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, object userState);
        IAsyncTask GetThumbnail(Stream stream, Size resolution, SyncCompletedHandler completed, object userState);
    }
}
