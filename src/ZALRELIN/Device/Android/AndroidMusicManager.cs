/*
 * Keeps a local copy of an Android device's music library and syncs it with the device over the
 * session. The library holds tracks, album, artist and genre category lists, and playlists.
 * Loading pulls pages of audio records through a media request. Its per-page handler rebuilds the
 * lists on the first page, merges attribute-flagged local records back in, and marks the state
 * Loaded on the last page. Saving and clearing both queue IQ packets on a MultiIQQueryTask that
 * runs them one after another. Their completion handlers move SyncState and, after a successful
 * clear, empty the local lists.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    internal class AndroidMusicManager : IMusicManager, IMobilePageReadSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IMobileClearAll, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
    {
        #region Private Fields

        /// <summary>
        /// Cached result of SupportFileExtensions; it stays null until the OS version parses with a
        /// nonzero major number.
        /// </summary>
        private string[] fileExtensions;

        private AndroidDevice device;
        private MusicList musics;
        private MusicCategoryList albums;
        private MusicCategoryList genres;
        private MusicCategoryList artists;
        private Playlists playlists;
        #endregion


        #region Constructors

        public AndroidMusicManager(AndroidDevice device)
        {
            this.device = device;
            // The track list gets this manager, while Playlists is built directly on the device.
            this.musics = new MusicList(this);
            this.albums = new MusicCategoryList();
            this.artists = new MusicCategoryList();
            this.genres = new MusicCategoryList();
            this.playlists = new Playlists(device);
        }
        #endregion

        /// <summary>
        /// The newer list differs from the older one only by "flac"; SupportFileExtensions picks
        /// between them by OS version.
        /// </summary>
        private static string[] AndroidDefaultExtensions = new string[6] { "mp3", "mp2", "aac", "ogg", "m4a", "flac" };
        private static string[] OldAndroidDefaultExtensions = new string[5] { "mp3", "mp2", "aac", "ogg", "m4a" };

        #region IAndroidDevice Members
        public Session Session { get { return device.Session; } }
        public AndroidDevice Device
        {
            get { return device; }
        }

        public TransferCoordinator TransferCoord
        {
            get { return device.Transfers; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public SyncState SyncState
        {
            get; private set;
        }


        public int SyncVersion
        {
            // The value is the sum of both counters, so a change to either tracks or playlists
            // changes the combined version.
            get { return musics.SyncVersion + playlists.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite | MobileSyncSupports.Write; }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                if (fileExtensions != null)
                    return fileExtensions;

                try
                {
                    // System.Version throws on null, empty or malformed text, which falls into the
                    // catch and returns the full list without caching it, so the parse is tried
                    // again on the next read.
                    System.Version osVersion = new System.Version(device.DeviceInfo.OSVersion);
                    // A major version of 0 returns the full list but leaves the cache empty.
                    if (osVersion.Major == 0)
                        return AndroidDefaultExtensions;

                    // For example "3.0" caches the list without flac, while "3.1" or "4.4" caches
                    // the full list.
                    if (osVersion.CompareTo(new System.Version(3, 1)) >= 0)
                        fileExtensions = AndroidDefaultExtensions;
                    else
                        fileExtensions = OldAndroidDefaultExtensions;
                    return fileExtensions;
                }
                catch
                {

                    return AndroidDefaultExtensions;
                }

            }
        }

        public IEncodeParams EncodeParams
        {
            get { return ZALRELIN.Conversion.EPEncodeParams.BuildAudioEncodeParams(A.DevicePlatform.Android); }
        }

        #endregion
        #region IMusicManager Members

        public IAudioList Musics { get { return musics; } }

        public IAudioCategoryList Artists { get { return artists; } }

        public IAudioCategoryList Albums { get { return albums; } }

        public IAudioCategoryList Genres { get { return genres; } }

        public IPlaylists Playlists { get { return playlists; } }

        /// <summary>
        /// Resets SyncState to None and empties every local list; playlists are reset rather than
        /// just cleared.
        /// </summary>
        internal void ClearLocalData()
        {
            SyncState = SyncState.None;
            musics.ListClear();
            albums.Clear();
            genres.Clear();
            artists.Clear();
            playlists.Reset();
        }

        #region IMobileReadSync Members 同步读取

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Uses a page size of 20 and no per-page callback.
            return Load(20, null, callback, userState);
        }
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            SyncState = SyncState.Loading;
            // OnMediaLoadPageCompleted is the internal page handler that rebuilds local data, and
            // the caller's handlers are passed along with it.
            return AndroidApps.MediaRequests.LoadMusics(device.Session, pageSize, OnMediaLoadPageCompleted, pageCompleted, completed, userState);
        }

        #endregion

        #region IMobileWriteSync Members 同步存储

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }
        /// <summary>
        /// Only records returned by GetChanges get a save task; with no changes the task holds no
        /// queries, and Start then completes it at once with success.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allcompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            SyncState = SyncState.Saving;
            MultiIQQueryTask task = new MultiIQQueryTask(device.Session, OnSaveAllCompleted, allcompleted, userState);
            foreach (Music file in musics.GetChanges())
            {
                task.Add(file.GetSaveTask(itemCompleted, userState));
            }
            task.Start();
            return task;
        }

        /// <summary>
        /// Only success moves the state to Loaded; any other result leaves it at Saving.
        /// </summary>
        private void OnSaveAllCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
                SyncState = SyncState.Loaded;
        }

        #endregion


        #region IMobileClearAll Members


        #endregion

        #endregion

        #region IAndroidMusicManager Members

        #endregion

        #region Private Methods 数据交换

        /// <summary>
        /// Returns null when the node is missing; otherwise reuses the category already stored
        /// under that id in dicCategory, or creates one, records it there and appends it to
        /// categories.
        /// </summary>
        private MusicCategory ToCategory(MediaCategoryNode packet, Dictionary<int, MusicCategory> dicCategory, MusicCategoryList categories)
        {
            MusicCategory category = null;

            if (packet!=null)
            {
                if (!dicCategory.TryGetValue(packet.id, out category))
                {
                    category = new MusicCategory(packet.id, packet.name);
                    dicCategory.Add(packet.id, category);
                    int index = categories.Add(category);
                }
            }

            return category;
        }


        /// <summary>
        /// Called once per page of the load; any non-response page sets Error, and only the last
        /// page sets Loaded.
        /// </summary>
        private void OnMediaLoadPageCompleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // 由于之前的记录会出现更新的情况（修改音效等），需要将各项记录收集起来进行对比更新
                Dictionary<string, Music> fileRecordDic = new Dictionary<string, Music>();
                // On the first page the list is walked backward so ListRemoveAt keeps the
                // remaining indices valid; only records with bit 1 of Attributes set are kept,
                // keyed by lowercased path.
                if (e.IsFirstPage)
                {
                    for (int i = musics.Count - 1; i >= 0; i--)
                    {
                        Music music = (Music)musics[i];
                        musics.ListRemoveAt(i);
                        if (((int)music.Attributes & 1) == 1)
                        {
                            // Paths are matched case-insensitively by lowercasing, so two kept
                            // records whose paths differ only by case would make Add throw.
                            fileRecordDic.Add(music.Path.ToLower(), music);
                        }
                    }

                    // Categories are cleared here because the page's nodes rebuild them.
                    musics.Clear();
                    albums.Clear();
                    artists.Clear();
                    genres.Clear();
                }

                AudioResponse response = e.GetResponse<AudioResponse>();
                if (response.items != null)
                {
                    // 重新缓冲，减少资源的再利用
                    Dictionary<int, MusicCategory> dicAlbums = new Dictionary<int, MusicCategory>();
                    Dictionary<int, MusicCategory> dicArtist = new Dictionary<int, MusicCategory>();
                    Dictionary<int, MusicCategory> dicGenres = new Dictionary<int, MusicCategory>();

                    foreach (AudioNode node in response.items)
                    {
                        MusicCategory album = ToCategory(node.album, dicAlbums, albums);
                        MusicCategory artist = ToCategory(node.artist, dicArtist, artists);
                        MusicCategory genre = ToCategory(node.genre, dicGenres, genres);

                        Music music;
                        // A matched record is updated in place with its sync flag cleared; on
                        // later pages the dictionary is empty, so every node becomes a new Music.
                        if (fileRecordDic.TryGetValue(node.path.ToLower(), out music))
                        {
                            music.ClearSyncFlag();
                            music.Update(node, album, artist, genre);
                        }
                        else
                        {
                            music = new Music(this, node, album, artist, genre);
                            musics.ListAdd(music);  // 原来没有，就直接添加
                        }
                        // Every loaded node, new or updated, ends with AcceptChanges.
                        music.AcceptChanges();
                    }
                }

                if (e.IsFirstPage)
                {
                    // Every kept record, matched on this page or not, goes back into the list
                    // through the DataItemList Add rather than ListAdd.
                    foreach (Music music in fileRecordDic.Values)
                    {
                        ((DataItemList<Music, IAudio>)musics).Add(music);  // 原来有，而服务器上没有的，添加进来
                    }
                }

                if (e.IsLastPage)
                {
                    SyncState = SyncState.Loaded;
                }
            }
            else
            {
                SyncState = SyncState.Error;
            }
        }
        #endregion



        #region IMobileClearAll Members

        /// <summary>
        /// Queues playlist removal, then audio removal; the audio step runs only if the playlist
        /// step's state is still response after its handler runs.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            MultiIQQueryTask task = new MultiIQQueryTask(device.Session, OnClearCompleted, completed, userState);
            // 删除所有的歌单
            task.Add(
                new IQPacket(IQPacketType.set, new MediaIQQuery("playlist", MediaAction.remove)),
                OnPlaylistClearCompleted, null);

            // 删除所有的歌曲
            task.Add(
                new IQPacket(IQPacketType.set, new MediaIQQuery("audio", MediaAction.remove)),
                null, null);
            task.Start();

            return task;
        }

        /// <summary>
        /// On success it makes sure playlists are loaded, clears them, saves and blocks until the
        /// save ends, then empties the local list and marks it Loaded; this blocking happens inside
        /// the response callback.
        /// </summary>
        private void OnPlaylistClearCompleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                if (((IMobileReadSync)this.Playlists).SyncState != SyncState.Loaded)
                {
                    // 状态不对，需要重新取得
                    IAsyncTask loadTask = ((IMobileReadSync)this.Playlists).Load(null, null);
                    // WaitDone() waits with no timeout, and its result is not checked.
                    bool waitDone = loadTask.WaitDone();

                    // 重新取得
                    loadTask = null;
                }
                this.Playlists.Clear();
                // 立即保存
                IAsyncTask saveTask = ((IMobileWriteSync)this.Playlists).Save(null, null);
                if (saveTask.WaitDone())
                {
                    e.State = IQResponseType.response;
                }
                saveTask = null;

                // The local list is emptied whether or not the save succeeded, and marking it
                // Loaded keeps it from being treated as needing sync.
                playlists.ListClear();

                // 排除同步
                this.playlists.SyncState = SyncState.Loaded;
            }
            else
            {
                // 清空失败
                playlists.ListClear();
                // 排除同步
                this.playlists.SyncState = SyncState.Loaded;
            }
        }

        // 清空LOCAL数据
        private void OnClearCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Only a successful chain clears local data; a failure leaves the lists and SyncState
            // unchanged.
            if (e.Result == SyncResult.Success)
            {
                musics.ListClear();
                playlists.ListClear();
                artists.Clear();
                albums.Clear();
                genres.Clear();
                // 由于没有保存该记录的导入结果，不能设置为SyncOK，后续会出错，只能设置同为SyncOK
                // 下次，导入完成后，又会回到正常状态
                this.SyncState = SyncState.Loaded;
            }
        }

        #endregion

    }
}
