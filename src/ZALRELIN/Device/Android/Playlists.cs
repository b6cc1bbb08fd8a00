/*
 * Keeps the device's playlists and tracks a load/save SyncState around them. Load sets Loading and
 * issues a playlist request whose response rebuilds the list from device nodes and ends in Loaded
 * or Error. Save sets Saving, gathers one save task per changed playlist into a MultiIQQueryTask,
 * and SaveCompleted ends in Loaded or Error. Playlists added here start as local entries until
 * their add request returns a device id.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class Playlists : DataItemList<Playlist, IPlaylist>, IPlaylists
    {
        AndroidDevice device;
        /// <summary>
        /// Reflects only this list's last load or save; Reset returns it to None.
        /// </summary>
        SyncState state;

        internal Playlists(AndroidDevice device)
        {
            this.device = device;
        }

        #region IMobileListSync メンバ

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public SyncState SyncState
        {
            get { return state; }
            internal set { state = value;  }
        }

        #endregion

        #region IMobileSync メンバ

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Write | MobileSyncSupports.Read; }
        }

        public void Reset()
        {
            state = SyncState.None;
            ListClear();
        }

        #endregion

        #region IMobileReadSync メンバ

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            state = SyncState.Loading;
            return AndroidApps.MediaRequests.LoadPlaylists(device.Session, LoadResponseHandler, callback, userState);
        }

        /// <summary>
        /// The list is cleared only on a successful response; on failure the previous playlists
        /// stay and state becomes Error.
        /// </summary>
        void LoadResponseHandler(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                ListClear();

                PlaylistResponse response = e.GetResponse<PlaylistResponse>();

                if (response.items != null)
                {
                    foreach (PlaylistResponse.PlaylistNode node in response.items)
                    {
                        Playlist item = new Playlist(device, node);
                        ListAdd(item);
                        // Accepting each loaded playlist right after adding it means it does not
                        // start out in a changed state.
                        item.AcceptChanges();
                    }
                }
                state = SyncState.Loaded;
            }
            else
            {
                state = SyncState.Error;
            }
        }


        #endregion

        #region IMobileWriteSync メンバ

        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            return Save(allCompleted, null, userState);
        }

        /// <summary>
        /// callback receives one result per playlist through each playlist's task and allCompleted
        /// the overall result; the shorter overload passes no per-playlist callback.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            state = SyncState.Saving;
            MultiIQQueryTask task = new MultiIQQueryTask(device.Session, SaveCompleted, allCompleted, userState);

            // Only playlists returned by GetChanges get a task; for each, GetSaveTask chooses add,
            // remove or update.
            foreach (Playlist playlist in GetChanges())
            {
                IQQueryTask ptask = playlist.GetSaveTask(callback, userState);
                task.Add(ptask);
            }

            task.Start();

            return task;
        }

        /// <summary>
        /// Any result other than Success sets Error.
        /// </summary>
        void SaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                state = SyncState.Loaded;
            }
            else
            {
                state = SyncState.Error;
            }
        }

        #endregion

        #region IPlaylists メンバ

        IPlaylist IPlaylists.Find(object id)
        {
            // id must be a boxed int or the cast throws; an id with no match returns null.
            return Find((int)id);
        }

        public Playlist Find(int id)
        {
            foreach (Playlist playlist in this)
            {
                if (playlist.Id == id)
                    return playlist;
            }

            return null;
        }

        /// <summary>
        /// The new playlist gets a random placeholder id and reaches the device only through a
        /// later Save.
        /// </summary>
        public IPlaylist Add(string name)
        {
            Playlist playlist = new Playlist(device, name);
            base.Add(playlist);
            return playlist;
        }

        IPlaylist IPlaylists.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        bool IPlaylists.Contains(IPlaylist item)
        {
            return Contains(item);
        }

        void IPlaylists.Clear()
        {
            Clear();
        }

        bool IPlaylists.Remove(IPlaylist item)
        {
            return base.Remove(item);
        }

        void IPlaylists.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        int IMobileReadSync.SyncVersion
        {
            get
            {
                return base.SyncVersion;
            }
        }

        #endregion
    }
}
