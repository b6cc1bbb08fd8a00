/*
 * Holds the entries of one Playlist and feeds their changes back to it. Entries loaded from a node
 * are accepted at once, while later adds, changes and deletes mark an Unchanged owner as modified
 * so its save builds an update; ToNode then encodes the changed entries for that request. The
 * IPlaylistItems members pass straight through to the base list.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems
    {
        Playlist owner;

        public PlaylistItems(Playlist owner)
        {
            this.owner = owner;
        }

        public PlaylistItems(Playlist owner, PlaylistItemNode[] nodes)
        {
            this.owner = owner;
            if (nodes != null)
            {
                foreach (PlaylistItemNode node in nodes)
                {
                    PlaylistItem item = new PlaylistItem(node);
                    ListAdd(item);
                    // Accepting right after adding keeps loaded entries out of the next change
                    // set.
                    item.AcceptChanges();
                }
            }
        }

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Change:
                case DataItemAction.Delete:
                    // Only an Unchanged owner is switched; an Added or Deleted playlist keeps its
                    // state.
                    if (owner.ItemState == DataItemState.Unchanged)
                        owner.SetModified();
                    break;
            }
        }

        /// <summary>
        /// Each entry is encoded with its own ItemState, not the playlist's, so one update can mix
        /// adds, removes and reorders.
        /// </summary>
        public PlaylistItemNode[] ToNode(DataItemState state)
        {
            List<PlaylistItemNode> nodes = new List<PlaylistItemNode>();

            foreach (PlaylistItem item in GetSubChanges(state))
            {
                nodes.Add(item.Record.ToNode(item.ItemState));
            }

            return nodes.ToArray();
        }

        #region IPlaylistItems メンバ

        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            // A mediaId that is not a boxed int throws InvalidCastException.
            PlaylistItem item = new PlaylistItem((int)mediaId);
            Add(item);
            return item;
        }

        public IPlaylistItem FindById(object id)
        {
            foreach (PlaylistItem item in this)
            {
                // Matches only when id is a boxed int of the same value; a boxed long 5 does not
                // equal item Id 5.
                if (item.Id.Equals(id))
                    return item;
            }
            return null;
        }

        public bool RemoveById(object id)
        {
            // Searching backwards removes only the last entry with that id.
            for (int i = Count - 1; i >= 0; i--)
            {
                IPlaylistItem item = this[i];
                if (((IObjectIdKeyDataItem)item).Id.Equals(id))
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        IPlaylistItem IPlaylistItems.this[int index]
        {
            get { return this[index]; }
        }

        bool IPlaylistItems.Contains(IPlaylistItem item)
        {
            return Contains(item);
        }

        void IPlaylistItems.Clear()
        {
            Clear();
        }

        bool IPlaylistItems.Remove(IPlaylistItem item)
        {
            return Remove(item);
        }

        void IPlaylistItems.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        #endregion
    }
}
