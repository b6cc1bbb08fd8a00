/*
 * Represents one playlist entry that points at a media id with a position, and encodes it for the
 * device according to its change state. The id is a random local value for entries created here,
 * or the device's id for entries read from a node.
 */
using System;

using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class PlaylistItem : DataItem<PlaylistItem.ItemRecord>, IPlaylistItem
    {
        #region Records

        public class ItemRecord : DataRecord
        {
            public int id;
            public int order;
            public int mediaid;

            public ItemRecord()
            {
            }

            public void FromNode(PlaylistItemNode node)
            {
                id = node.id;
                mediaid = node.mediaid;
                order = node.order;
            }

            /// <summary>
            /// An Added item of order 3 becomes a node with state Add and order 3; Deleted gets
            /// state Remove and no order set; an Unchanged item carries only id and mediaid.
            /// </summary>
            public PlaylistItemNode ToNode(DataItemState state)
            {
                PlaylistItemNode node = new PlaylistItemNode();
                node.id = id;
                node.mediaid = mediaid;

                switch (state)
                {
                    case DataItemState.Added:
                        node.state = DataUpdateState.Add;
                        // Intentional fall through here.
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.order = order;
                        break;
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                }

                return node;
            }

        }
        #endregion

        /// <summary>
        /// Held only in memory; ToNode never sends it.
        /// </summary>
        IPlayableMedia media;

        private static readonly Random idRandom = new Random();

        #region IPlaylistItem メンバ

        /// <summary>
        /// The random id lets UpdateResponseHandler find this item again through the oldid the
        /// device returns.
        /// </summary>
        public PlaylistItem(int mediaid)
        {
            Record.mediaid = mediaid;
            lock (idRandom)
            {
                Record.id = idRandom.Next();
            }
        }

        public PlaylistItem(PlaylistItemNode node)
        {
            Record.FromNode(node);
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

        /// <summary>
        /// Exposes the int mediaid boxed as object.
        /// </summary>
        public object MediaId
        {
            get { return Record.mediaid; }
        }

        public int Order
        {
            get { return Record.order; }
            set { Record.order = value; }
        }

        #endregion

        #region IPlaylistItem メンバ

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public IPlayableMedia Media
        {
            get { return this.media; }
            set { this.media = value; }
        }

        #endregion
    }
}
