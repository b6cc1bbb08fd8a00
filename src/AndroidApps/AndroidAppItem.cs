/*
 * Represents one Android application on a connected device, either built from a local package file
 * or stream about to be installed, or loaded from an app description the device returned. Install,
 * move and remove requests take one of two routes. Over USB without root they go through ADB
 * helpers; otherwise they go as query packets or file transfers over the device session.
 * Completion callbacks clear the in-progress flags in _attributes, refresh the AppRecord from the
 * device's reply and then accept or reject the pending changes. Waiters blocked in WaitUntilLoaded
 * are released once an install finishes through SetInited.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Threading;

using DORLAVIO.Localization;

using ICSharpCode.SharpZipLib.Zip;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using static ZALRELIN.Device.Android.Protocols.Packets.AppResponse;

namespace AndroidApps
{
    /// <summary>
    /// Implements IAndroidDeviceAppItem.
    /// </summary>
    internal class AndroidAppItem : DataItem<AndroidAppItem.AppRecord>, IDeviceAppItem, IAndroidDeviceAppItem, IDataItem, IMobileItemSync, IMoveableDeviceAppItem
    {
        /// <summary>
        /// Owning manager; every device call goes through its Device and every query packet through
        /// its Session.
        /// </summary>
        AndroidAppManager _device;

        /// <summary>
        /// Local progress flags kept apart from the record. UserInstall marks an item built from a
        /// local package that the device has not yet confirmed; the other flags mark a move or
        /// install in flight.
        /// </summary>
        MediaFlags _attributes;

        /// <summary>
        /// Local package path kept only for USB installs, so the package name can be decoded again
        /// after ADB finishes.
        /// </summary>
        string _installPackagePath;

        /// <summary>
        /// Device path the package was uploaded to during a session install; DeleteTransferFile
        /// removes it.
        /// </summary>
        string _installTempDataFile;  

        /// <summary>
        /// Set once an install completes, successful or not, so WaitUntilLoaded stops waiting.
        /// </summary>
        bool _isInited;

        /// <summary>
        /// Created lazily by LoadedWaitHandle and signalled by SetInited; both take the same lock
        /// so a Set is never lost.
        /// </summary>
        ManualResetEvent _initedEvent;

        #region Events
        EventHandler _writeCompletedEvent;

        EventHandler _deleteCompletedEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// The package name and version are read from the file itself, so the item can be named and
        /// queried before the device knows it. If decoding fails or throws, those fields stay unset
        /// and Write falls back to a hash-based file name.
        /// </summary>
        public AndroidAppItem(AndroidAppManager device, string filePath)
        {

            _device = device;
            Record.DisplayName2 = System.IO.Path.GetFileName(filePath);
            Record.Size2       = new FileInfo(filePath).Length;
            Record.InstallDate = DateTime.Now;

            _attributes        = MediaFlags.UserInstall;

            using (ApkDecoder decoder = new ApkDecoder(filePath))
            {
                try
                {
                    if (decoder.DecodePackage())
                    {
                        Record.PackageName2 = decoder.PackageName;
                        Record.VersionCode2 = decoder.VersionCode;
                        Record.VersionName = decoder.VersionName;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("------------------decoder.DecodePackage()---error-----------");
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Items built from a device reply carry no UserInstall flag, so deleting them sends a real
        /// remove request.
        /// </summary>
        public AndroidAppItem(AndroidAppManager device,  AppNode node)
        {
            _device = device;
            Record.LoadFromAppNode(node);
        }
     
        public AndroidAppItem(AndroidAppManager device,  Stream stream, string name)
        {
            _device            = device;
            Record.DisplayName2 = name;
            Record.Size2       = stream.Length;
            Record.InstallDate = DateTime.Now;

            _attributes        = MediaFlags.UserInstall;

            // The decoder reads the stream, so its position is saved here and restored below. That
            // way the later transfer starts from where the caller left it.
            long pos = stream.Position;

            using (ApkDecoder decoder = new ApkDecoder(stream))
            {
                try
                {
                    if (decoder.DecodePackage())
                    {
                        Record.PackageName2 = decoder.PackageName;
                        Record.VersionCode2 = decoder.VersionCode;
                        Record.VersionName = decoder.VersionName;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("------------------stream decoder.DecodePackage()---error-----------");
                    Console.WriteLine(ex.Message);
                }          
            }

            stream.Position = pos;
        }
        #endregion

        /// <summary>
        /// The event is made on first request, with a double check under the lock. If the item is
        /// already inited it is created signalled, so a late caller does not wait for a Set that
        /// has already happened.
        /// </summary>
        public WaitHandle LoadedWaitHandle
        {
            get
            {
                if (_initedEvent == null)
                {
                    lock (this)
                    {
                        if (_initedEvent == null)
                        {
                            _initedEvent = new ManualResetEvent(false);

                            if (_isInited)
                            {
                                _initedEvent.Set();
                            }
                        }
                    }
                }

                return _initedEvent;
            }
        }

        #region implements IAppDataItem
        /// <summary>
        /// Gets the name of the package, package is a unique identification.
        /// </summary>
        public string PackageName
        {
            get
            {
                return Record.PackageName2;
            }
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Record.DisplayName2;
            }
        }

        /// <summary>
        /// Gets the thumbnail's bytes which is converted from application's icon.
        /// </summary>
        public byte[] IconData
        {
            get
            {
                return Record.IconData2;
            }
        }

        /// <summary>
        /// Gets the source path of the application file on device file system.
        /// </summary>
        public string Path
        {
            get
            {
                return Record.SourceDir;
            }
        }

        /// <summary>
        /// Gets the path of application data file folder on device file system.
        /// </summary>
        public string DataPath
        {
            get
            {
                return Record.DataDir;
            }
        }

        /// <summary>
        /// Gets the time when the application was added to device file system.
        /// </summary>
        public DateTime AddedTime
        {
            get
            {
                return Record.InstallDate;
            }
        }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        public string Version
        {
            get
            {
                return Record.VersionName;
            }
        }

        /// <summary>
        /// Gets the version code of the application.
        /// </summary>
        public int VersionCode
        {
            get
            {
                return Record.VersionCode2;
            }
        }

        /// <summary>
        /// Gets the total size of the application on device file system.
        /// </summary>
        public long Size
        {
            get
            {
                return Record.Size2;
            }
        }

        /// <summary>
        /// Gets the cache size of the application cached on device.
        /// </summary>
        public long CacheSize
        {
            get
            {
                return Record.CacheSize2;
            }
        }

        /// <summary>
        /// Gets the size of data that generated by application on device.
        /// </summary>
        public long DataSize
        {
            get
            {
                return Record.DataSize2;
            }
        }

        /// <summary>
        /// Gets the occupation memory size when running.
        /// </summary>
        public long Memory
        {
            get
            {
                return Record.Memory2;
            }
        }

        public MediaFlags Attributes
        {
            get
            {
                return _attributes;
            }
        }

        public AppAttributes AppAttributes
        {
            get
            {
                return Record.Attributes2;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is system application.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                // Bit test on the record's attributes; LoadFromAppNode sets IsSystem when the
                // node's issystem value is non-zero.
                return (AppAttributes & AppAttributes.IsSystem) == AppAttributes.IsSystem;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is device self's application.
        /// </summary>
        public bool IsOwnApp
        {
            get
            {
                return (AppAttributes & AppAttributes.IsDaemon) == AppAttributes.IsDaemon;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application is running on device.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return (AppAttributes & AppAttributes.IsRunning) == AppAttributes.IsRunning;
            }
        }

        /// <summary>
        /// Gets the place which the application is located.
        /// </summary>
        public AppInstallMedia InstallMedia
        {
            get
            {
                // Only the external-storage bit from the last device reply decides this; any other
                // location reports as Memory.
                bool opted = Record.IsExtStorage;
                if (opted)
                {
                    return AppInstallMedia.SD;
                }

                return AppInstallMedia.Memory;
            }
        }

        /// <summary>
        /// Gets the permissions set of the application. 
        /// </summary>
        public IDictionary<string, string> Permissions
        {
            get
            {
                return Record.Permissions2;
            }
        }

        /// <summary>
        /// Lock-free add: if another thread changed the delegate between the read and the exchange,
        /// CompareExchange returns that newer value and the loop retries on it.
        /// </summary>
        public event EventHandler WiFiInstallCompleted
        {
            add
            {
                EventHandler oldHander = _writeCompletedEvent;

                EventHandler comparand;
                do
                {
                    comparand = oldHander;
                    oldHander = Interlocked.CompareExchange(ref _writeCompletedEvent, comparand + value, comparand);

                } while (oldHander != comparand);
            }

            // The remove uses the same compare-and-retry loop, so concurrent subscriptions are not
            // lost.
            remove
            {
                EventHandler oldHander = _writeCompletedEvent;

                EventHandler comparand;
                do
                {
                    comparand = oldHander;
                    oldHander = Interlocked.CompareExchange(ref _writeCompletedEvent, comparand - value, comparand);

                } while (oldHander != comparand);
            }
        }

        /// <summary>
        /// Uninstall subscriptions use the same retry loop on their own field.
        /// </summary>
        public event EventHandler WiFiUnInstallCompleted
        {
            add
            {
                EventHandler oldHander = _deleteCompletedEvent;

                EventHandler comparand;
                do
                {
                    comparand = oldHander;
                    oldHander = Interlocked.CompareExchange(ref _deleteCompletedEvent, comparand + value, comparand);

                } while (oldHander != comparand);
            }

            remove
            {
                EventHandler oldHander = _deleteCompletedEvent;

                EventHandler comparand;
                do
                {
                    comparand = oldHander;
                    oldHander = Interlocked.CompareExchange(ref _deleteCompletedEvent, comparand - value, comparand);

                } while (oldHander != comparand);
            }
        }

        /// <summary>
        /// Move the application place on device from SD card to local memory or from local memory to SD Card.
        /// </summary>
        /// <param name="destMedia"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask MovePlace(AppInstallMedia destMedia, SyncCompletedHandler completed, object userState)
        {
            // Both flags stay set until OnAppMovePlaceResponse or OnAdbMovePlaceAppCompleted
            // clears them.
            _attributes |= MediaFlags.MovingMedia;

            _attributes |= MediaFlags.InstallingOrUninstalling;

            IDaemonManager client = _device.Device.Daemon;

            // Root counts only when the device reports root and the daemon client exists and holds
            // root power.
            bool isRooted = _device.Device.DeviceInfo.HasRoot && client != null && client.HasRootPower;

            //use Wi-Fi or using system application or device rooted
            if (_device.Device.ConnectionMode != DeviceConnectionMode.USB ||
                isRooted ||
                this.IsSystem)
            {
                // The session route is used for Wi-Fi, rooted devices or system apps. destMedia is
                // not passed here, so the device side decides the target.
                IAsyncTask task = AppOperator.MovePlaceApp(_device.Session, this.PackageName,
                    new IQResponseEventHandler(OnAppMovePlaceResponse), completed, userState);

                return task;
            }
            else //using ADB over USB
            {
                // The ADB route needs the on-device source path and size of the package, and
                // reports back through OnAdbMovePlaceAppCompleted before the caller's handler.
                return AdbHelper.MoveAppPlace(_device.Device, this.Path, destMedia,
                    this.Size, new SyncCompletedHandler(OnAdbMovePlaceAppCompleted), completed, userState);
            }
        }

        /// <summary>
        /// The flags are cleared on every reply state, including errors. The record is refreshed
        /// only on a real response carrying an item, and only while the item is still attached.
        /// </summary>
        private void OnAppMovePlaceResponse(object sender, IQResponseEventArgs e)
        {
            _attributes &= ~MediaFlags.MovingMedia;

            _attributes &= ~MediaFlags.InstallingOrUninstalling;

            if (e.State == IQResponseType.response)
            {
                InstallAppResponse rsp = e.GetResponse<InstallAppResponse>();

                if (rsp.item != null)
                {
                    if (this.ItemState != DataItemState.Detached)
                    {
                        Record.LoadFromAppNode(rsp.item);

                        if (rsp.item.icon != null)
                        {
                            // The icon is copied again after LoadFromAppNode, so a bad base64
                            // string throws here instead of being logged.
                            Record.IconData2 = Convert.FromBase64String(rsp.item.icon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Install an application from specified path to device.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="appInstallMedia"></param>
        /// <param name="overwrite"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public IAsyncTask Write(string path, AppInstallMedia appInstallMedia, bool overwrite, 
            SyncCompletedHandler completed, object userState)
        {
            // Over USB, ADB installs straight from the local path. Otherwise the file is opened as
            // a stream and uploaded through the session transfer queue.
            if (_device.Device.ConnectionMode == DeviceConnectionMode.USB)
            {
                _attributes |= MediaFlags.InstallingOrUninstalling;

                _installPackagePath = path;

                return AdbHelper.InstallApp(_device.Device, path, appInstallMedia, overwrite,
                    new SyncCompletedHandler(OnAdbWriteAppCompleted), completed, userState);
            }
            else
            {
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                return Write(fs, System.IO.Path.GetFileName(path), appInstallMedia, overwrite, completed, userState);

            }
        }

        public IAsyncTask Write(Stream sourceStream, string destFileName, AppInstallMedia appInstallMedia, 
            bool overwrite, SyncCompletedHandler completed, object userState)
        {
            _attributes |= MediaFlags.InstallingOrUninstalling;

            // The target is chosen by free space; see GetInstallFolder.
            string parent = GetInstallFolder(_device.Device.IsSDCardExists);

            if (!string.IsNullOrEmpty(PackageName))
            {
                // The upload is named after the package, keeping the source extension: a package
                // "a.b.c" sent as "x.apk" becomes "a.b.c.apk". The daemon's own package keeps the
                // name it was given.
                if (string.Compare(this.PackageName, DaemonConfig.AppPackage, true) != 0)
                {
                    destFileName = this.PackageName + System.IO.Path.GetExtension(destFileName);
                }
            }
            else
            {
                // With no decoded package name, the hash code of the given name becomes the base
                // name, with the extension kept.
                int tick = destFileName.GetHashCode();

                destFileName = tick.ToString() + System.IO.Path.GetExtension(destFileName);
            }

            string destPath = ConvertHelper.CombinePath(parent, destFileName);
            // The path is remembered so DeleteTransferFile can remove the upload after install or
            // on failure.
            _installTempDataFile = destPath;

            SendAppTransferItem task = new SendAppTransferItem(sourceStream, destPath, appInstallMedia, overwrite);
            // The caller's handler rides on the task's Tag, because OnTransferCompleted receives
            // only the task and calls that handler itself.
            task.Tag = completed;

            _device.Device.Transfers.AddSendTask(task, new SyncCompletedHandler(OnTransferCompleted), userState);

            return task;
        }

        /// <summary>
        /// Runs after an ADB move. On success it blocks up to 20 seconds each for the icon and then
        /// the full info. The refreshed record is accepted whether or not those waits finished in
        /// time.
        /// </summary>
        private void OnAdbMovePlaceAppCompleted(object sender, SyncCompletedEventArgs e)
        {
            _attributes &= ~MediaFlags.InstallingOrUninstalling;

            _attributes &= ~MediaFlags.MovingMedia;

            if (e.Result == SyncResult.Success)
            {
                IAsyncTask getIconTask = GetThumbnail(null, System.Drawing.Size.Empty, null, null);
                if (getIconTask != null)
                {
                    getIconTask.WaitDone(20000);
                }

                IAsyncTask reloadTask = LoadAllInfo(null, null);
                if (reloadTask != null)
                {
                    reloadTask.WaitDone(20000);
                }

                AcceptChanges();
            }
        }

        /// <summary>
        /// The ADB install gives back no app description, so the package name is decoded from the
        /// local file. LoadAllInfo can then query the device by that name.
        /// </summary>
        private void OnAdbWriteAppCompleted(object sender, SyncCompletedEventArgs e)
        {
            _attributes &= ~MediaFlags.UserInstall;

            _attributes &= ~MediaFlags.InstallingOrUninstalling;

            if (e.Result == SyncResult.Success)
            {
                try
                {
                    using (ApkDecoder decoder = new ApkDecoder(_installPackagePath))
                    {
                        if (decoder.DecodePackage())
                        {
                            Record.PackageName2 = decoder.PackageName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }

                Record.InstallDate = DateTime.Now;

                IAsyncTask reloadTask = LoadAllInfo(null, null);
                if (reloadTask != null)
                {
                    reloadTask.WaitDone(20000);
                }

                AcceptChanges();
            }
            else
            {
                // On failure the pending changes are rolled back. SetInited still runs below so
                // waiters are not left blocked.
                RejectChanges();
            }
            SetInited();
        }

        /// <summary>
        /// Picks the root with more free space only when a card exists. For example, card 3 GB free
        /// against memory 1 GB gives the card root; a tie gives memory.
        /// </summary>
        private string GetInstallFolder(bool isExternalMemoryExist)
        {
            string memPath = _device.Device.StorageInfos.Memory.RootPath;
            string cardPath = _device.Device.StorageInfos.Card.RootPath;

            string path;

            if (isExternalMemoryExist)
            {
                if (_device.Device.StorageInfos.Card.Available > 
                    _device.Device.StorageInfos.Memory.Available)
                {
                    path = cardPath;
                }
                else
                {
                    path = memPath;
                }
            }
            else
            {
                path = memPath;
            }

            return path;
        }

        internal void DeleteTransferFile()
        {
            if (!string.IsNullOrEmpty(_installTempDataFile))
            {
                _device.Device.FileManager.Delete(_installTempDataFile);
            }
        }

        /// <summary>
        /// The item's own handler for a session upload. It refreshes the record from the install
        /// reply when there is one, and otherwise from the uploaded package.
        /// </summary>
        private void OnTransferCompleted(object sender, SyncCompletedEventArgs e)
        {
            SendAppTransferItem task = (SendAppTransferItem)sender;

            _attributes &= ~MediaFlags.UserInstall;

            _attributes &= ~MediaFlags.InstallingOrUninstalling;

            if (e.Result == SyncResult.Success)
            {
                if (task.InstallResult != null && task.InstallResult.item != null)
                {
                    Record.LoadFromAppNode(task.InstallResult.item);
                    AcceptChanges();
                }
                else
                {
                    // With no app description in the reply, the source stream is rewound so the
                    // package is decoded from its start.
                    task.SourceStream.Position = 0;

                    using (ApkDecoder decoder = new ApkDecoder(task.SourceStream))
                    {
                        if (decoder.Decode())
                        {
                            Record.LoadFromStream(task.SourceStream);
                            AcceptChanges();
                        }
                    }
                }
            }
            else if(e.ErrorCode != 1)
            { 
                RejectChanges();
                DeleteTransferFile();
            }

            // The caller's handler, stored in Tag by Write, is called for every outcome after the
            // item's own state is settled.
            SyncCompletedHandler theHandler = task.Tag as SyncCompletedHandler;
            if(theHandler != null)
            {
                theHandler(this, e);
            }

        }

        /// <summary>
        /// Called when the device reports the install finished. It accepts the changes, removes the
        /// uploaded file and reloads info for up to 10 seconds. Only then are waiters released and
        /// the event raised, so handlers see refreshed data.
        /// </summary>
        internal void RaiseInstallCompleted(EventArgs e)
        {
            AcceptChanges();

            DeleteTransferFile();

            IAsyncTask task = LoadAllInfo(null, null);
            bool success = task.WaitDone(10000); // recheck app info after modification

            SetInited();

            // The delegate is copied to a local first, so a concurrent remove cannot null it
            // between the check and the call.
            EventHandler onWiFiInstallCompleted = _writeCompletedEvent;

            if (onWiFiInstallCompleted != null)
            {
                onWiFiInstallCompleted(this, e);
            }
        }

        internal void RaiseUninstallCompleted(EventArgs e)
        {
            AcceptChanges();

            EventHandler onWiFiUnInstallCompleted = _deleteCompletedEvent;

            if (onWiFiUnInstallCompleted != null)
            {
                onWiFiUnInstallCompleted(this, e);
            }
        }

        /// <summary>
        /// Load the application's icon from device and write it to the stream specified.
        /// </summary>
        /// <param name="userStream"></param>
        /// <param name="resolution"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public IAsyncTask GetThumbnail(Stream userStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Response handler for the icon query. A failed base64 decode is logged and keeps the
            // previous icon, which is then still written to userStream if one was given.
            IQResponseEventHandler cmdCompletedHandler = (sender, e) =>
            {
                if (e.State == IQResponseType.response)
                {
                    InstallAppResponse rsp = e.GetResponse<InstallAppResponse>();
                    if (rsp.item != null)
                    {
                        if (this.ItemState != DataItemState.Detached)
                        {
                            if (rsp.item.icon != null)
                            {
                                try
                                {
                                    Record.IconData2 = Convert.FromBase64String(rsp.item.icon);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine("Decode App thumbnail error:" + ex.Message);
                                }

                                if (userStream != null && Record.IconData2 != null)
                                {
                                    userStream.Write(Record.IconData2, 0, Record.IconData2.Length);
                                }
                            }
                        }
                    }
                }
            };

            // Passing null stream and handlers, as OnAdbMovePlaceAppCompleted does, only refreshes
            // IconData2.
            return AppOperator.GetAppThumbnail(_device.Session, this.PackageName, cmdCompletedHandler, completed, userState);
        }

        public IAsyncTask LoadAllInfo(SyncCompletedHandler completed, object userState)
        {
            // The reply goes through LoadFromAppNode, which resets attributes and permissions but
            // keeps the old icon when the reply carries none.
            return AppOperator.GetAppInfo(_device.Session, this.PackageName,
                new IQResponseEventHandler((sender, e) =>
                {
                    if (e.State == IQResponseType.response)
                    {
                        InstallAppResponse rsp = e.GetResponse<InstallAppResponse>();
                        if (rsp.item != null && this.ItemState != DataItemState.Detached)
                        {
                            Record.LoadFromAppNode(rsp.item);
                        }
                    }
                }), completed, userState);
        }

        /// <summary>
        /// Read the application file from device and write to target data stream specified.
        /// </summary>
        /// <param name="destStream"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Read(Stream destStream, SyncCompletedHandler completed, object userState)
        {
            // Both Read overloads pull from Path, the on-device source path, which is known only
            // after a device reply has filled SourceDir.
            return this._device.Device.Transfers.AddReceiveTask(
                this.Path, destStream, false, completed, userState);
        }

        /// <summary>
        /// Read the application file from device and save to local path specified.
        /// </summary>
        /// <param name="destPath"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Read(string destPath, SyncCompletedHandler completed, object userState)
        {
            return this._device.Device.Transfers.AddReceiveFileTask(this.Path, destPath, completed, userState);
        }

        /// <summary>
        /// Drops the not-yet-installed mark, so a later delete is sent to the device instead of
        /// just being accepted locally.
        /// </summary>
        internal void ClearPendingFlag()
        {
            _attributes &= ~MediaFlags.UserInstall;
        }

        /// <summary>
        /// Save the applications changed to device.
        /// </summary>
        public IQQueryTask CreateRemoveQueryTask(SyncItemCompletedHandler schCallback, object schState)
        {
            // Three cases. An item not marked deleted gives null. A deleted item still marked
            // UserInstall was never installed, so it is accepted locally and gives null. Any other
            // deleted item gets a remove task.
            DataItemState saveState = this.ItemState;
            if (saveState != DataItemState.Deleted)
            {
            }
            else if((_attributes & MediaFlags.UserInstall) == MediaFlags.UserInstall)
            {
                AcceptChanges();
            }
            else //requesting
            {
                IDaemonManager client = _device.Device.Daemon;
                bool isRooted = _device.Device.DeviceInfo.HasRoot && client != null && client.HasRootPower;

                //using Wi-Fi or system application or device rooted
                if (_device.Device.ConnectionMode == DeviceConnectionMode.WiFi ||
                    isRooted ||
                    this.IsSystem)
                {
                    IQPacket packet = new IQPacket(IQPacketType.set,
                        new AppInfoQuery(MediaAction.remove, this.PackageName));

                    return new DataIQQueryTask(packet,
                        new IQResponseEventHandler((sender, e) =>
                        {
                            switch (e.State)
                            {
                                case IQResponseType.response:
                                    AcceptChanges();
                                    break;
                                case IQResponseType.cancelled:
                                case IQResponseType.error:
                                    // Cancel and error replies roll the deletion back, except
                                    // error code 2, which leaves the item marked deleted.
                                    if (e.ErrorCode != 2)
                                    {
                                        RejectChanges();
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }), schCallback, schState, this, SyncItemAction.Delete);
                }
                else //using adb shell over USB
                {
                    // The ADB remove task is given the device's PSN and this item, and carries the
                    // caller's callback itself.
                    AppRemoveQueryTask task = new AppRemoveQueryTask(this, this.PackageName, _device.Device.DeviceInfo.PSN, false, schCallback, schState);

                    return task;
                }
            }

            return null;
        }

        /// <summary>
        /// Save the applications changed to device.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            // The returned task is null when nothing needs to go to the device, and then nothing
            // is started.
            IQQueryTask task = CreateRemoveQueryTask(callback, userState);
            if (task != null)
            {
                task.Start(_device.Session);
            }

            return task;
        }

        /// <summary>
        /// Returns whether an install has completed. After a timeout it returns false, and at once
        /// if the item was inited before the call.
        /// </summary>
        public bool WaitUntilLoaded(int millisecondsTimeout)
        {
            if (!this._isInited)
            {
                WaitHandle handle = this.LoadedWaitHandle;
                handle.WaitOne(millisecondsTimeout, false);
            }

            return this._isInited;
        }

        /// <summary>
        /// Notify the wait thread completed
        /// </summary>
        private void SetInited()
        {
            // Taken with the lock used in LoadedWaitHandle, so an event made there either sees
            // _isInited true or is signalled here.
            lock (this)
            {
                this._isInited = true;

                this._initedEvent?.Set();
            }
        }
        #endregion

        /// <summary>
        /// Holds the application information of the item.
        /// </summary>
        internal class AppRecord : DataRecord
        {
            /// <summary>
            /// The fields are filled by one of three loaders and read through the item's
            /// properties; any field no loader set keeps its default.
            /// </summary>
            public string PackageName2;
            public string DisplayName2;
            public byte[] IconData2;
            public string SourceDir;
            public string DataDir;
            public DateTime InstallDate;
            public string VersionName;
            public int VersionCode2;
            public long CacheSize2;
            public long DataSize2;
            public long Size2;
            public long Memory2;
            public AppAttributes Attributes2;
            public bool IsExtStorage;
            /// <summary>
            /// Rebuilt on every LoadFromAppNode; keys are permission names, values the text looked
            /// up for each.
            /// </summary>
            public Dictionary<string, string> Permissions2 = new Dictionary<string, string>();

            public AppRecord()
            {
            }

            /// <summary>
            /// All fields are set only when Decode succeeds; on failure the record is left as it
            /// was.
            /// </summary>
            public void LoadFromApk(string filePath)
            {
                ApkDecoder decoder = new ApkDecoder(filePath);
                if (decoder.Decode())
                {
                    PackageName2 = decoder.PackageName;
                    DisplayName2 = decoder.GetAppName(string.Empty, string.Empty);
                    IconData2 = decoder.DefaultAppIcon;
                    VersionName = decoder.VersionName;
                    VersionCode2 = decoder.VersionCode;
                    Size2 = decoder.PackageSize;
                }
            }

            /// <summary>
            /// Same as LoadFromApk, reading from the stream's current position.
            /// </summary>
            public void LoadFromStream(Stream stream)
            {
                ApkDecoder decoder = new ApkDecoder(stream);
                if (decoder.Decode())
                {
                    PackageName2 = decoder.PackageName;
                    DisplayName2 = decoder.GetAppName(string.Empty, string.Empty);
                    IconData2 = decoder.DefaultAppIcon;
                    VersionName = decoder.VersionName;
                    VersionCode2 = decoder.VersionCode;
                    Size2 = decoder.PackageSize;
                }
            }

            /// <summary>
            /// Replaces the record from a device description. Attributes are rebuilt from zero, so
            /// flags from an earlier load do not linger.
            /// </summary>
            public void LoadFromAppNode(AppNode node)
            {
                Attributes2 = 0;
                DisplayName2 = node.appname;
                PackageName2 = node.packagename;
                // The data folder is built from the package name: "a.b" gives "/data/data/a.b".
                DataDir = string.Format("/data/data/{0}", node.packagename);

                if (node.icon != null)
                {
                    try
                    {
                        IconData2 = Convert.FromBase64String(node.icon);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Decode App thumbnail error:" + ex.Message);
                    }
                }

                SourceDir = node.sourcedir;
                VersionName = node.versionname;
                VersionCode2 = node.versioncode;
                Size2 = node.size;
                CacheSize2 = node.cachesize;
                DataSize2 = node.datasize;
                // The node's memory value is scaled by 1000: 2048 becomes 2,048,000.
                Memory2 = node.memory * 1000;
                // FromUnixSeconds reads Unix seconds or milliseconds (values above 1e10), so the
                // milliseconds that ToAppNode writes read back the same.
                InstallDate = ConvertHelper.FromUnixSeconds(node.installdate);

                if (string.Equals(PackageName2, DaemonConfig.AppPackage, StringComparison.InvariantCultureIgnoreCase))
                {
                    Attributes2 |= AppAttributes.IsDaemon;
                }

                if (node.issystem != 0)
                {
                    Attributes2 |= AppAttributes.IsSystem;
                }

                if (node.isrunning != 0)
                {
                    Attributes2 |= AppAttributes.IsRunning;
                }

                // A zero iscanmove sets CanntMove, the only flag here set by a zero value.
                if (node.iscanmove == 0)
                {
                    Attributes2 |= AppAttributes.CanntMove;
                }

                IsExtStorage = node.isextstorage != 0;

                Permissions2.Clear();
                if (node.permissions != null)
                {
                    // Entries are split on ';' and empty ones skipped. A repeated name throws on
                    // Add and is ignored, so "A;B;;A" yields keys A and B.
                    string[] permissions = node.permissions.Split(new char[] { ';' });
                    foreach (string permission in permissions)
                    {
                        if (!string.IsNullOrEmpty(permission))
                        {
                            string text = ML.GetText(permission);
                            try
                            {
                                Permissions2.Add(permission, text);
                            }
                            catch (ArgumentException)
                            {
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the description fields back out, with the install date as Unix milliseconds.
            /// Attribute flags, permissions and the data folder are not written.
            /// </summary>
            public AppNode ToAppNode(DataItemState state)
            {
                AppNode node = new AppNode();
                node.appname = DisplayName2;
                node.packagename = PackageName2;

                if (IconData2 != null)
                {
                    node.icon = Convert.ToBase64String(IconData2);
                }

                node.sourcedir = SourceDir;
                node.versionname = VersionName;
                node.versioncode = VersionCode2;
                node.size = Size2;
                node.cachesize = CacheSize2;
                node.datasize = DataSize2;
                node.installdate = ConvertHelper.ToUnixMilliseconds(InstallDate);
                // Memory goes back through division by 1000, so 2,048,000 becomes 2048.
                node.memory = (int)Memory2 / 1000;
                node.isextstorage = IsExtStorage ? 1 : 0;

                return node;
            }
        }
    }
}
