/*
 * Holds the device's app entries and syncs them with the device. Load pages the list in through
 * AppOperator.GetAppList, replacing the contents on the first page and marking the state Loaded
 * after the last page. Install decodes a package into an item, registers it locally and writes it
 * to the device unless an entry with an equal or newer version code already exists. Save turns the
 * pending changes into removal queries run together as one MultiIQQueryTask. The explicit
 * interface members forward to the DataItemList base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
	[AssemblyInfo("2015.04.17")]

	class AppItemList : DataItemList<AndroidAppItem, IDeviceAppItem>, IAppItemList, IMobilePageReadSync
	{
        private AndroidAppManager _manager;
        private SyncState _mSyncState;
        internal AppItemList(AndroidAppManager manager)
        {
            _manager = manager;
        }

        public SyncState SyncState { get { return _mSyncState; } }
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Batch; } }
        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.Read | MobileSyncSupports.Write; } }

        internal void Reset()
        {
            _mSyncState = SyncState.None;
            base.ListClear(); 
        }

        public IDeviceAppItem Install(string path, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler callback, Object userState, out IAsyncTask task)
        {
            AndroidAppItem item = new AndroidAppItem(_manager, path);
            // CheckPackageExist may swap item for the existing entry. Example: if an entry with
            // version code 5 exists, a new package with code 6 gives false and is written, while
            // code 5 gives true and, without overwrite, a failed DummyAsyncTask with the existing
            // entry as the return value.
            bool result = CheckPackageExist(ref item);
            if(overwrite || result == false)
            {
                // When overwrite is set and the package already exists, Write runs on the existing
                // entry, not on the newly built one.
                task = item.Write(path, appInstallMedia, true, callback, userState);   
            } else
            {
                task = new DummyAsyncTask(false, "install_failed_already_exists", callback, null);
            }
           
            return item;
        }

        public IDeviceAppItem Install(Stream sourceStream, string destFileName, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, object userState, out IAsyncTask task)
        {
            // The position is saved and restored around the item constructor, so Write starts from
            // where the caller's data began, whatever the constructor read.
            long _start = sourceStream.Position;
            AndroidAppItem item = new AndroidAppItem(_manager,sourceStream, destFileName);
            sourceStream.Position = _start;
            bool result = CheckPackageExist(ref item);
            if(overwrite || result == false )
            {
                task = item.Write(sourceStream, destFileName, appInstallMedia, true, completed, userState);
            } else
            {
                task = new DummyAsyncTask(false, "install_failed_already_exists", completed, null);
            }
            return item;
        }

        /// <summary>
        /// Returns true only when a same-named entry has a version code at least as high. A new
        /// package is added to the list before any write to the device happens.
        /// </summary>
        private bool CheckPackageExist(ref AndroidAppItem item)
        {
            foreach (AndroidAppItem exists in this)
            {
                if (string.Equals(exists.PackageName, item.PackageName, StringComparison.CurrentCultureIgnoreCase))
                {
                    bool result = item.VersionCode <= exists.VersionCode;
                  
                    item = exists;
                    return result;
                }
            }

            base.Add(item);
            return false;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            // Uses a default page size of 20 and no per-page callback.
            return Load(20, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler callback, Object userState)
        {
            // The state becomes Loading before the request. Any non-response page sets Error, and
            // only the last successful page sets Loaded.
            _mSyncState = SyncState.Loading;
            return AppOperator.GetAppList(_manager.Session, pageSize, (sender, e) =>
            {
                if (e.State == IQResponseType.response)
                {
                    // Clearing on the first page makes a reload replace the list instead of
                    // appending duplicates.
                    if (e.IsFirstPage) { this.ListClear(); }
                    AppResponse resp = e.GetResponse<AppResponse>();
                    if (resp.items != null)
                    {
                        foreach (AppResponse.AppNode node in resp.items)
                        {
                            AndroidAppItem item = new AndroidAppItem(_manager, node);
                            // AcceptChanges marks loaded items as unchanged, so they are not
                            // picked up by Save's GetChanges.
                            this.ListAdd(item); item.AcceptChanges();
                        }
                    }
                    if (e.IsLastPage) 
                    {
                        _mSyncState = SyncState.Loaded;
                    }
                }
                else
                    _mSyncState = SyncState.Error;
            }, pageComplated, callback, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, Object userState)
        {
            MultiIQQueryTask task = new MultiIQQueryTask(_manager.Session, allCompleted, userState);

            // Every pending change becomes a removal query, so Save only ever uninstalls on the
            // device.
            foreach (AndroidAppItem change in this.GetChanges())
            {
                task.Add(change.CreateRemoveQueryTask(itemCompleted, userState));
            }
            task.Start();

            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, Object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Decodes the APK locally, then asks the device whether that package exists. The result is
        /// false if decoding fails, the package name is empty, or no response arrives within the
        /// 20000 wait.
        /// </summary>
        public bool IsInstalled(string path)
        {
            bool result = false;
            using (ApkDecoder reader = new ApkDecoder(path))
            {
                if (reader.DecodePackage())
                {
                    if (!string.IsNullOrEmpty(reader.PackageName))
                    {
                        IQResponseEventHandler callback = (sender, e) =>
                        {
                            if (e.State == IQResponseType.response)
                            {
                                InstalledAppResponse resp = e.GetResponse<InstalledAppResponse>();
                                result = resp.exist;
                            }                               
                        };

                        IAsyncTask task = _manager.Session.SendIQPacket(
                            new IQPacket(IQPacketType.get,
                            new AppInfoQuery(MediaAction.exist, reader.PackageName)), callback, null);
                        task.WaitDone(20000);
                        // Cancel follows the wait unconditionally, ending the task whether or not
                        // it finished.
                        task.Cancel();
                    }
                }
            }

            return result;
        }

        IDeviceAppItem IAppItemList.Find(String szID)
        {
            return FindByPackageName(szID);
        }

        /// <summary>
        /// Matches package names case-insensitively and returns the first hit, or null when nothing
        /// matches.
        /// </summary>
        public AndroidAppItem FindByPackageName(String szID)
        {
            foreach (AndroidAppItem item in this)
            {
                if (string.Compare(item.PackageName, szID, true) == 0)
                    return item;
            }

            return null;
        }

        IDeviceAppItem IAppItemList.this[Int32 i]
        {
            get { return base[i]; }
        }

        void IAppItemList.Clear()
        {
            base.Clear();
        }

        Boolean IAppItemList.Remove(IDeviceAppItem index)
        {
            return base.Remove(index);
        }

        void IAppItemList.RemoveAt(Int32 i)
        {
            base.RemoveAt(i);
        }

        int IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }
    }
}
