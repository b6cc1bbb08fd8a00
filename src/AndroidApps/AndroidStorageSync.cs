/*
 * Tracks an Android device's internal memory, primary card and external card space, and derives
 * media folder paths from the card root. The constructor subscribes to pushed storageinfo messages
 * on the device session, and these only raise MountedChanged. Load sends a storage info request.
 * OnStorageInfoResponse handles the reply: it fills the three StorageSpaceInfo objects, the card
 * root and the mount state, then marks the data Loaded and bumps SyncVersion. EnsureLoaded wraps
 * Load for blocking callers, and ResetSync makes the next EnsureLoaded request again.
 */
namespace AndroidApps
{
    using System;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal class AndroidStorageSync : IStorageSpaceInfos, IMobileReadSync
    {
        private readonly AndroidDevice device;
        private Session session;
        private SyncState syncState;
        private int resetCount;
        /// <summary>
        /// Incremented on every reply of type response, including one that carries no storage data.
        /// </summary>
        private int syncVersion;
        private StorageSpaceInfo memoryInfo;
        private StorageSpaceInfo cardInfo;
        private StorageSpaceInfo externalCardInfo;
        /// <summary>
        /// Written only by OnStorageInfoResponse from the card total; OnStorageInfoMessage compares
        /// pushed states against it.
        /// </summary>
        private MediaMountState mountState;
        /// <summary>
        /// Default card root used by every path property until a reply supplies a nonempty path.
        /// </summary>
        internal string sdcardRoot = "/mnt/sdcard";
        private const string StorageInfoPath = "/msg/body[@ns='storageinfo']";

        public event EventHandler MountedChanged;

        public AndroidStorageSync(AndroidDevice device)
        {
            this.device = device;
            this.memoryInfo = new StorageSpaceInfo();
            this.cardInfo = new StorageSpaceInfo();
            this.externalCardInfo = new StorageSpaceInfo();
            this.session = device.Session;
            // Registers for unsolicited storageinfo messages, which arrive separately from the
            // request and reply path used by Load.
            this.session.PacketDispatcher.AddHandler("/msg/body[@ns='storageinfo']", new ReceivePacketHandler(this.OnStorageInfoMessage));
        }

        private void OnStorageInfoMessage(object sender, XmlElement element)
        {
            if (element != null)
            {
                MsgResponsePacket packet = new MsgResponsePacket(element, typeof(StorageInfoMsgBody));
                if (packet.Body is StorageInfoMsgBody body)
                {
                    // Fires only when the pushed state differs from the one recorded by the last
                    // Load reply and is not Shared; the recorded state itself is left unchanged
                    // here.
                    if ((this.mountState != body.media.state) && (body.media.state != MediaMountState.Shared))
                    {
                        this.OnMountedChanged();
                    }
                }
            }
        }

        private void OnMountedChanged()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null invocation.
            EventHandler handler = this.MountedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returning to None makes the next EnsureLoaded issue a fresh request; the cached values
        /// stay readable until then.
        /// </summary>
        internal void ResetSync()
        {
            this.syncState = SyncState.None;
            this.resetCount++;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Set before the request is sent, so a reply that arrives quickly still leaves Loaded
            // or Error as the final state.
            this.syncState = SyncState.Loading;
            return OthersOperator.GetStorageInfo(this.session, new IQResponseEventHandler(this.OnStorageInfoResponse), callback, userState);
        }

        private void OnStorageInfoResponse(object sender, IQResponseEventArgs args)
        {
            // Any other reply type, such as error or timeout, sets Error and leaves all cached
            // values untouched.
            if (args.State == IQResponseType.response)
            {
                StorageInfoResponse response = args.GetResponse<StorageInfoResponse>();
                // A reply without a storageinfo body still counts as loaded and keeps the previous
                // values.
                if (response.storageinfo != null)
                {
                    this.memoryInfo.Load(StorageMedium.Mobile, response.storageinfo.memtotal, response.storageinfo.memavailable, "/");
                    StorageMedium storeMedium = StorageMedium.Card;
                    // A nonempty sdextpath means a separate external card: it fills ExternalCard
                    // and the primary card is labelled SDCard. Otherwise the medium follows the
                    // reported state: BuiltinCard gives SDCard, SDCard gives Card, and any other
                    // value gives Card.
                    if (!string.IsNullOrEmpty(response.storageinfo.sdextpath))
                    {
                        storeMedium = StorageMedium.SDCard;
                        this.externalCardInfo.Load(storeMedium, response.storageinfo.sdexttotal, response.storageinfo.sdextavail, response.storageinfo.sdextpath);
                    }
                    else
                    {
                        storeMedium = StorageMedium.Card;
                        switch (response.storageinfo.state)
                        {
                            case StorageType.BuiltinCard:
                                storeMedium = StorageMedium.SDCard;
                                break;

                            case StorageType.SDCard:
                                storeMedium = StorageMedium.Card;
                                break;
                        }
                    }
                    string rootPath = response.storageinfo.path;
                    // An empty path keeps the previous root for the path properties, though
                    // cardInfo still records the empty value.
                    if (!string.IsNullOrEmpty(rootPath))
                    {
                        this.sdcardRoot = rootPath;
                    }
                    this.cardInfo.Load(storeMedium, response.storageinfo.sdtotal, response.storageinfo.sdavailable, rootPath);
                    // Mount state is inferred from capacity: any positive sdtotal counts as
                    // Mounted, and zero or negative counts as Unmounted.
                    if (response.storageinfo.sdtotal > 0L)
                    {
                        this.mountState = MediaMountState.Mounted;
                    }
                    else
                    {
                        this.mountState = MediaMountState.Unmounted;
                    }
                }
                this.syncVersion++;
                this.syncState = SyncState.Loaded;
            }
            else
            {
                this.syncState = SyncState.Error;
            }
        }

        public bool EnsureLoaded()
        {
            // Any state other than Loaded, including Loading or Error, starts a new Load and waits
            // on it with a timeout argument of -1.
            if (this.syncState != SyncState.Loaded)
            {
                IAsyncTask task = this.Load(null, null);
                bool flag = task.WaitDone(-1);
            }
            // The result reflects the state after the wait, so an error or timeout reply yields
            // false.
            return (this.syncState == SyncState.Loaded);
        }

        public SyncState SyncState =>
            this.syncState;

        public int SyncVersion =>
            this.syncVersion;

        public MobileSyncSupports SyncSupports =>
            MobileSyncSupports.Read;

        public IStorageSpaceInfo Memory =>
            this.memoryInfo;

        public IStorageSpaceInfo Card =>
            this.cardInfo;

        public IStorageSpaceInfo ExternalCard =>
            this.externalCardInfo;

        /// <summary>
        /// Fixed app-private location that does not depend on the card root.
        /// </summary>
        public string PrivateCachePath =>
            $"/data/data/{DaemonConfig.AppPackage}/cache";

        /// <summary>
        /// Unlike the other path properties, this one ends with a slash.
        /// </summary>
        public string ExternalCachePath =>
            (this.sdcardRoot + $"/Android/data/{DaemonConfig.AppPackage}/cache/");

        public string DcimPath =>
            (this.sdcardRoot + "/DCIM");

        public string MusicPath =>
            (this.sdcardRoot + "/Music");

        public string PodcastsPath =>
            (this.sdcardRoot + "/Podcasts");

        public string RingtonesPath =>
            (this.sdcardRoot + "/Ringtones");

        public string AlarmsPath =>
            (this.sdcardRoot + "/Alarms");

        public string NotificationsPath =>
            (this.sdcardRoot + "/Notifications");

        public string PicturesPath =>
            (this.sdcardRoot + "/Pictures");

        public string MoviesPath =>
            (this.sdcardRoot + "/Movies");
    }
}
