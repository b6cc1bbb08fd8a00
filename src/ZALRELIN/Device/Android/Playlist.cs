/*
 * Models one device playlist whose id and name sit in a ListRecord and whose members sit in a
 * PlaylistItems list. Save asks GetSaveTask to choose add, remove or update from the playlist's
 * ItemState. GetTask wraps ToNode's output in a set IQ packet with a PlaylistQuery, and the task
 * runs on the device session. The response handlers then write device-assigned ids back and call
 * AcceptChanges on the items and on the playlist. A playlist made locally carries a random id
 * until the add response replaces it.
 */
using System;

using AndroidApps;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class Playlist : DataItem<Playlist.ListRecord>, IPlaylist
    {
        #region Records

        public class ListRecord : DataRecord
        {
            public int id;
            public string name;

            public ListRecord()
            {
            }

            /// <summary>
            /// Copies only id and name; the node's members are turned into items by the
            /// PlaylistItems constructor instead.
            /// </summary>
            public void FromNode(Playlist owner, PlaylistResponse.PlaylistNode node)
            {
                id = node.id;
                name = node.name;
            }
        }
        #endregion


        /// <summary>
        /// Its Session is where Save starts the request.
        /// </summary>
        AndroidDevice device;

        public PlaylistItems items;
        private static readonly Random idGenerator = new Random();

        /// <summary>
        /// Builds a playlist that exists only locally; its random id is sent with the add request
        /// and overwritten by the first id in the add response.
        /// </summary>
        internal Playlist(AndroidDevice device, String name)
        {
            this.device = device;
            // Playlists created in quick succession draw from one shared generator, so their
            // placeholder ids differ.
            lock (idGenerator) { Record.id = idGenerator.Next(); }
            Record.name = name;
            items = new PlaylistItems(this);
        }

        /// <summary>
        /// Builds a playlist from a device node; Playlists.LoadResponseHandler calls AcceptChanges
        /// right after, so it does not begin as a change.
        /// </summary>
        internal Playlist(AndroidDevice device, PlaylistResponse.PlaylistNode node)
        {
            this.device = device;
            Record.FromNode(this, node);

            items = new PlaylistItems(this, node.members);
        }

        #region IPlaylist メンバ

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

        IPlaylistItems IPlaylist.Items
        {
            get { return items; }
        }

        #endregion

        #region IPlaylist メンバ


        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Title
        {
            get { return Record.name; }
            set { Record.name = value; }
        }

        public PlaylistKind Kind
        {
            get { return PlaylistKind.Customer; }
        }

        public MediaFlags Attributes
        {
            get { return MediaFlags.None; }
        }

        public PlaylistItems Items
        {
            get { return this.items; }
        }
        #endregion

        /// <summary>
        /// Id is always filled in, but name and changed members only for Added or Modified, so a
        /// Deleted playlist with id 42 yields a node carrying just id 42.
        /// </summary>
        public PlaylistResponse.PlaylistNode ToNode()
        {
            PlaylistResponse.PlaylistNode node = new PlaylistResponse.PlaylistNode();
            node.id = this.Id;
            switch (ItemState)
            {
                case DataItemState.Added:
                case DataItemState.Modified:
                    node.name = this.Title;
                    node.members = items.ToNode(ItemState);
                    break;
            }

            return node;

        }

        /// <summary>
        /// Returns null when there is nothing to send: Unchanged, Modified with Id 0, or Deleted
        /// with Id 0.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = null;

            switch (this.ItemState)
            {
                case DataItemState.Added:
                    task = GetTask(MediaAction.add, AddResponseHandler, completed, userState);
                    break;
                case DataItemState.Deleted:
                    // With Id 0 no remove request is built; the deletion is accepted locally and
                    // the callback is invoked at once with Success and SyncItemAction.Delete.
                    if (Id != 0)
                    {
                        task = GetTask(MediaAction.remove, null, completed, userState);
                    }
                    else
                    {
                        AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
                    }
                    break;
                case DataItemState.Modified:
                    if (Id != 0)
                    {
                        task = GetTask(MediaAction.update, UpdateResponseHandler, completed, userState);
                    }
                    break;
            }

            return task;
        }

        IQQueryTask GetTask(MediaAction action, IQResponseEventHandler handler, SyncItemCompletedHandler completed, object userState)
        {
            PlaylistResponse.PlaylistNode node = ToNode();
            IQPacket iq = new IQPacket(IQPacketType.set, new PlaylistQuery(action, node));
            return new DataItemIQQueryTask(this, iq, handler, completed, userState);
        }

        /// <summary>
        /// Takes the id from the first returned node only, accepting item changes before the
        /// playlist's own; a non-response state or a reply without items calls no AcceptChanges.
        /// </summary>
        void AddResponseHandler(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                PlaylistResponse response = e.GetResponse<PlaylistResponse>();

                if (response.items != null)
                {
                    foreach (PlaylistResponse.PlaylistNode node in response.items)
                    {
                        Id = node.id;
                        this.items.AcceptChanges();
                        AcceptChanges();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps placeholder item ids to device ids: a returned member with oldid 123456 and id 7
        /// renames the local item 123456 to 7, while members with oldid 0 are skipped.
        /// </summary>
        void UpdateResponseHandler(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                PlaylistResponse response = e.GetResponse<PlaylistResponse>();

                if (response.items != null)
                {
                    foreach (PlaylistResponse.PlaylistNode node in response.items)
                    {
                        foreach (PlaylistItemNode itemNode in node.members)
                        {
                            if (itemNode.oldid != 0)
                            {
                                foreach (PlaylistItem item in this.Items)
                                {
                                    if(item.Id == itemNode.oldid)
                                    {
                                        item.Id = itemNode.id;
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs on any response, even when items is null, unlike AddResponseHandler.
                this.Items.AcceptChanges();
                this.AcceptChanges();
            }
        }


        /// <summary>
        /// Returns null, without starting anything, when GetSaveTask has no request for the current
        /// state.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, Object userState)
        {
            IQQueryTask task = GetSaveTask(callback, userState);
            if (task != null)
            {
                task.Start(device.Session);
            }

            return task;
        }
    }
}
