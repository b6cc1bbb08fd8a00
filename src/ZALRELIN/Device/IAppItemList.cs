/*
 * Declares the syncable collection of apps on a device, indexed by position and looked up by
 * package name.
 */
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
    public interface IAppItemList : System.Collections.ICollection, IMobileListSync
    {
        IDeviceAppItem this[int index] { get; }
        /// <summary>
        /// Both Install overloads return the new item at once and hand back the IAsyncTask through
        /// the out parameter, so the caller can wait on it or cancel it.
        /// </summary>
        IDeviceAppItem Install(string path, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler callback, object userState, out IAsyncTask task);
        IDeviceAppItem Install(Stream sourceStream, string destFileName, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler callback, object userState, out IAsyncTask task);
        bool IsInstalled(string path);
        IDeviceAppItem Find(string packageName);
        void Clear();
        bool Remove(IDeviceAppItem value);
        void RemoveAt(int index);
    }
}
