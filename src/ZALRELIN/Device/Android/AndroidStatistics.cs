/*
 * Keeps per-category counts and sizes of the data on an Android device and refreshes them from a
 * statistics query. Load sends the query through OthersOperator on the device session. OnResponse
 * then replaces the category items from the reply's deviceinfo node, derives the combined media
 * figure, bumps the sync version and marks the state Loaded, or marks Error on failure. ResetAll
 * zeroes every item and moves the state to Loading. Statistics notification messages reach
 * OnStatMsgBody through a handler registered in the constructor.
 */
using System.Xml;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class AndroidStatistics : IDataStatistics, IMobileReadSync
    {
        /// <summary>
        /// XPath selecting statistics-namespace message bodies; the constructor registers
        /// OnStatMsgBody with the session's packet dispatcher under this path.
        /// </summary>
        private const string StatMsgBody = @"/msg/body[@ns='statistics']";

        /// <summary>
        /// Every item starts as an empty StatItem, so each property returns a non-null zero figure
        /// before the first load.
        /// </summary>
        internal AndroidStatistics(AndroidDevice device)
        {
            _device = device;

            _contactsStat = new StatItem();
            _smsStat = new StatItem();
            _imagesStat = new StatItem();
            _moviesStat = new StatItem();
            _audioStat = new StatItem();
            _appStat = new StatItem();
            _eventsStat = new StatItem();
            _callLogsStat = new StatItem();
            _medias =new StatItem();
            _playlists = new StatItem();

            device.Session.PacketDispatcher.AddHandler(StatMsgBody, OnStatMsgBody);
        }

        #region IDataStatistics Members
        public SyncState SyncState
        {
            get { return _syncState; }
        }

        public int SyncVersion
        {
            get { return _syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public IStatItem Contacts
        {
            get { return _contactsStat; }
        }

        public IStatItem Sms
        {
            get { return _smsStat; }
        }

        public IStatItem AppInfo
        {
            get { return _appStat; }
        }

        public IStatItem Photos
        {
            get { return _imagesStat; }
        }

        public IStatItem Musics
        {
            get { return _audioStat; }
        }

        public IStatItem Movies
        {
            get { return _moviesStat; }
        }

        public IStatItem Calllog
        {
            get { return _callLogsStat; }
        }

        public IStatItem Events
        {
            get { return _eventsStat; }
        }

        public IStatItem Playlists
        {
            get { return _playlists; }
        }

        public IStatItem Medias
        {
            get { return _medias; }
        }


        #endregion

        /// <summary>
        /// Ignores a null element; otherwise wraps the element in a response packet whose body is
        /// read as a StatisticsNotifyMsgBody.
        /// </summary>
        void OnStatMsgBody(object sender, XmlElement element)
        {
            if (element == null)
                return;

            MsgResponsePacket packet = new MsgResponsePacket(element, typeof(StatisticsNotifyMsgBody));

            StatisticsNotifyMsgBody body = packet.Body as StatisticsNotifyMsgBody;
            if (body != null && body.recommend > 0)
            {
            }
        }

        internal void ResetAll()
        {
            // The version rises on reset as well as on each successful load, so a reader comparing
            // SyncVersion sees either one as a change.
            _syncVersion++;

            _syncState = SyncState.Loading;

            // Items are zeroed in place, so references already handed out through the properties
            // see the reset.
            _contactsStat.Reset();
            _smsStat.Reset();
            _imagesStat.Reset();
            _moviesStat.Reset();
            _audioStat.Reset();
            _appStat.Reset();
            _eventsStat.Reset();
            _callLogsStat.Reset();
            _medias.Reset();
            _playlists.Reset();
        }

        /// <summary>
        /// The reply is handled by OnResponse, which updates the fields; callback and userState are
        /// passed along with it to the operator call.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback,object userState)
        {
            return OthersOperator.GetStatisticsInfo(_device.Session, OnResponse, callback, userState);
        }

        void OnResponse(object sender,  IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                StatisticsResponse response = e.GetResponse<StatisticsResponse>();
                if (response.deviceinfo != null)
                {
                    // These eight items are replaced by new objects, so a reference taken earlier
                    // keeps the old figures, while _medias is updated in place and _playlists is
                    // not touched here.
                    _contactsStat = new StatItem(response.deviceinfo.contact); 
                    _smsStat = new StatItem(response.deviceinfo.sms);
                    _imagesStat = new StatItem(response.deviceinfo.image);
                    _moviesStat = new StatItem(response.deviceinfo.video);
                    _audioStat = new StatItem(response.deviceinfo.audio);
                    _appStat = new StatItem(response.deviceinfo.allinstalledappinfo);
                    _eventsStat = new StatItem(response.deviceinfo.events);
                    _callLogsStat = new StatItem(response.deviceinfo.calllog);

                    // Media is audio plus video, e.g. audio 10 items of 500 bytes and video 3
                    // items of 2000 bytes give 13 items and 2500 bytes.
                    _medias.Count = _audioStat.Count + _moviesStat.Count;
                    _medias.Size = _audioStat.Size + _moviesStat.Size;
                }
                // Version and state advance even when deviceinfo is null, in which case the
                // previous figures stay.
                _syncVersion++;
                _syncState = SyncState.Loaded;
            }
            else
            {
                // On failure the version is not bumped and the previous figures stay.
                _syncState = SyncState.Error;
            }
        }

        #region private members
        private AndroidDevice _device;

        private SyncState _syncState;
        private int _syncVersion;

        private StatItem _contactsStat;
        private StatItem _smsStat;
        private StatItem _imagesStat;
        private StatItem _moviesStat;
        private StatItem _audioStat;
        private StatItem _appStat;
        private StatItem _eventsStat;
        private StatItem _callLogsStat;
        private StatItem _playlists;

        private StatItem _medias;
        #endregion
    }

    /// <summary>
    /// Count and size pair for one category, built empty, from a response node's length and size,
    /// or from explicit values.
    /// </summary>
    public class StatItem : IStatItem
    {
        public StatItem() { }

        public StatItem(StatisticsResponse.StatNode node)
        {
            _count = node.length;
            _size = node.size;
        }

        public StatItem(int count, long size)
        {
            _count = count;
            _size = size;
        }

        #region IStatItem Members

        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        #endregion

        public void Reset()
        {
            _count = 0;
            _size = 0;
        }

        private long _size;
        private int _count;
    }
}
