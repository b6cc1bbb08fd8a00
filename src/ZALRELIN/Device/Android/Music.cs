/*
 * Represents one audio file on an Android device as an editable data item whose values live in a
 * nested MusicRecord. The record is filled from an AudioNode plus its album, artist and genre
 * categories, from a MediaNode returned by a media scan, or directly for an item created locally.
 * Uploads, downloads and thumbnail requests go to the manager's transfer coordinator. Saving a
 * deletion or a metadata change builds an AudioQuery set packet from the record and wraps it in a
 * DataItemIQQueryTask. The attributes flags track whether an item is new and whether an upload is
 * running, and the response handlers call AcceptChanges once the device confirms.
 */
using System;
using System.IO;
using System.Drawing;

using AndroidApps;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using static ZALRELIN.Device.Android.Protocols.Packets.MediaScanResponse;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Every property below reads straight from the base class's Record, except Attributes, which
    /// is kept on this object and is never sent to the device.
    /// </summary>
    public class Music : DataItem<Music.MusicRecord>, IAudio, IPlayableMedia, IMedia, IDataItem, IObjectIdKeyDataItem, IMobileItemSync
    {
        #region Fields

        /// <summary>
        /// Supplies the transfer coordinator, the device's file manager and the session that Save
        /// starts its task on.
        /// </summary>
        private AndroidMusicManager manager;
        /// <summary>
        /// New is set by the second constructor and cleared by OnWriteCompleted or ClearSyncFlag;
        /// Synchronizing is set only from Write until its completion callback runs.
        /// </summary>
        private MediaFlags attributes;

        #endregion

        #region Ctors

        /// <summary>
        /// Builds an item from device data through the AudioNode Update overload, so attributes
        /// keep their default value and New is not set.
        /// </summary>
        internal Music(AndroidMusicManager manager,
            AudioNode node,
            MusicCategory album, MusicCategory artist, MusicCategory genre)
        {
            this.manager = manager;

            Update(node, album, artist, genre);
        }

        /// <summary>
        /// Builds an item for a file known only locally, as MusicList.Add does with id 0; album,
        /// artist and genre stay null in the record.
        /// </summary>
        internal Music(AndroidMusicManager manager,
            int id, string name, string path, DateTime addedTime, DateTime modifiedTime)
        {
            this.manager = manager;

            this.Record = new MusicRecord(id, name, path, addedTime, modifiedTime);

            this.attributes = MediaFlags.New;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Explicit key for keyed lookups, returning the same int as Id, boxed.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.id; }
        }

        /// <summary>
        ///     Gets the ID.
        /// </summary>
        public int Id
        {
            get { return this.Record.id; }
        }

        /// <summary>
        ///     Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return this.Record.name; }
            // Changes only the record's name; after a successful update,
            // OnSaveRequestResponseForChange derives a new path from it.
            set { this.Record.name = value; }
        }

        /// <summary>
        ///     Gets the extension.
        /// </summary>
        public string Extension
        {
            // Stored without the leading dot, so a path ending in song.mp3 gives mp3.
            get { return this.Record.extension; }
        }

        /// <summary>
        ///     Gets the path.
        /// </summary>
        public string Path
        {
            get { return this.Record.path; }
        }

        /// <summary>
        ///     Gets the duration.
        /// </summary>
        public double Duration
        {
            // The node value is divided by 1000 on load and multiplied back in ToNode, so 215000
            // reads here as 215.0.
            get { return this.Record.duration; }
        }

        /// <summary>
        ///     Gets the file size.
        /// </summary>
        public long Size
        {
            // Loaded from the node, and overwritten by Write with the length of the stream being
            // uploaded.
            get { return this.Record.fileSize; }
        }

        /// <summary>
        ///     Gets the MIME type.
        /// </summary>
        public string MimeType
        {
            get { return this.Record.mimeType; }
        }

        /// <summary>
        ///     Gets the storage medium.
        /// </summary>
        public StorageMedium StoreMedium
        {
            get { return this.Record.storeMedium; }
        }

        /// <summary>
        ///     Gets the added time.
        /// </summary>
        public DateTime AddedTime
        {
            get { return this.Record.addedTime; }
        }

        /// <summary>
        ///     Gets the modified time.
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return this.Record.modifiedTime; }
        }

        /// <summary>
        ///     Gets the artist.
        /// </summary>
        public string Artist
        {
            get { return this.Record.artist; }
        }

        /// <summary>
        ///     Gets the album.
        /// </summary>
        public string Album
        {
            // Album, Artist and Genre are empty strings when a category is missing, but can be
            // null for locally created items or for a category whose title was the unknown
            // placeholder.
            get { return this.Record.album; }
        }

        /// <summary>
        ///     Gets the genre.
        /// </summary>
        public string Genre
        {
            get { return this.Record.genre; }
        }

        /// <summary>
        ///     Gets the year.
        /// </summary>
        public int Year
        {
            get { return this.Record.year; }
        }

        /// <summary>
        ///     Gets the media type.
        /// </summary>
        public MediaType MediaType
        {
            get { return this.Record.type; }
        }

        /// <summary>
        ///     Gets the attributes.
        /// </summary>
        public MediaFlags Attributes
        {
            get { return this.attributes; }
        }

        /// <summary>
        ///     Gets the media category type.
        /// </summary>
        public MediaCategoryType Category
        {
            get { return this.Record.cateType; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Updates the record from a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="album">The album.</param>
        /// <param name="artist">The artist.</param>
        /// <param name="genre">The genre.</param>
        internal void Update(AudioNode node,
            MusicCategory album, MusicCategory artist, MusicCategory genre)
        {
            // A null category leaves the matching field as an empty string; every other record
            // field is overwritten.
            this.Record.Load(node, album, artist, genre);
        }

        /// <summary>
        /// Applied after an upload with the media scanner's node; unlike the other overload it
        /// keeps the current name and path when the node gives empty ones.
        /// </summary>
        internal void Update(MediaNode node)
        {
            this.Record.Load(node);
        }

        #endregion

        #region IReadableMedia Members

        /// <summary>
        /// Uploads the stream to this item's Path, so the stream must report Length. The
        /// coordinator calls OnWriteCompleted rather than the caller's handler, which is kept in
        /// the task's Tag so the bookkeeping runs before the result is forwarded.
        /// </summary>
        public IAsyncTask Write(Stream sourceStream,
            SyncCompletedHandler completed, object userState)
        {
            this.Record.fileSize = sourceStream.Length;
            this.attributes |= MediaFlags.Synchronizing;

            SendMediaTransferItem task = manager.TransferCoord.AddMediaFileTask(
                sourceStream, this.Path, false,
                this.OnWriteCompleted, userState);
            task.Tag = completed;

            return task;
        }

        /// <summary>
        /// Both flags are cleared whatever the result, so a failed upload also stops the item from
        /// counting as New.
        /// </summary>
        private void OnWriteCompleted(object sender, SyncCompletedEventArgs e)
        {
            SendMediaTransferItem task = (SendMediaTransferItem)sender;

            this.attributes &= ~MediaFlags.New;
            this.attributes &= ~MediaFlags.Synchronizing;

            if (e.Result == SyncResult.Success)
            {
                // Only a successful upload of an item with pending changes refreshes the record
                // from the scan result, including the id the device assigned, and then accepts the
                // changes so later saves see it as unchanged.
                if (this.ItemState != DataItemState.Unchanged)
                {
                    if (task.ScanResult != null)
                    {
                        if (task.ScanResult.mediascanner != null)
                            this.Update(task.ScanResult.mediascanner);
                    }

                    this.AcceptChanges();
                }
            }

            // A null completed was stored in Tag as null and is skipped here.
            SyncCompletedHandler handler = task.Tag as SyncCompletedHandler;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Asks for an audio thumbnail by both id and path at the given resolution, written into
        /// the caller's stream.
        /// </summary>
        public IAsyncTask GetThumbnail(Stream stream, Size resolution,
            SyncCompletedHandler completed, object userState)
        {
            return manager.TransferCoord.AddReceiveThumbnailTask(
                this.Record.id, resolution, this.Path, stream, false, ThumbnailType.audio, completed, userState);
        }

        #endregion

        #region IWritableMedia Members

        /// <summary>
        /// Downloads the file at Path into the caller's stream; the Read overload below writes to a
        /// local file path instead.
        /// </summary>
        public IAsyncTask Read(Stream destStream,
            SyncCompletedHandler completed, object userState)
        {
            return manager.TransferCoord.AddReceiveTask(
                Path, destStream, false, completed, userState);
        }

        public IAsyncTask Read(string destPath,
            SyncCompletedHandler completed, object userState)
        {
            return manager.TransferCoord.AddReceiveFileTask(
                         Path, destPath,
                         completed, userState);
        }

        #endregion

        #region IZalrelinItem Members

        /// <summary>
        /// Opens the file directly through the device's file manager, without creating a transfer
        /// task.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return manager.Device.FileManager.Open(Path, mode, options);
        }

        #endregion

        #region IKSynchronizable<AudioNode> Members

        /// <summary>
        /// Clears only New; Synchronizing is left as it is.
        /// </summary>
        internal void ClearSyncFlag()
        {
            this.attributes &= ~MediaFlags.New;
        }

        /// <summary>
        /// Returns null without starting anything when GetSaveTask has nothing to send.
        /// </summary>
        public IAsyncTask Save(
            SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = GetSaveTask(completed, userState);
            if (task != null)
                task.Start(this.manager.Session);
            return task;
        }

        /// <summary>
        /// Only Deleted and Modified produce a task; Added, Unchanged and any other state return
        /// null.
        /// </summary>
        public IQQueryTask GetSaveTask(
            SyncItemCompletedHandler completed, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.Deleted:
                    // Id 0 marks an item the device has no row for, so the deletion is accepted
                    // locally and completed is raised at once with Success and Delete, and null is
                    // returned.
                    if (this.Id == 0)
                    {
                        AcceptChanges();

                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(
                                userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                    }
                    else
                    {
                        return GetSaveTaskCore(
                            MediaAction.remove, OnSaveRequestResponseForRemove,
                            completed, userState);
                    }
                    break;
                case DataItemState.Modified:
                    // A modified item with id 0 has no device row to update, so no task is built.
                    if (this.Id != 0)
                    {
                        return GetSaveTaskCore(
                            MediaAction.update, OnSaveRequestResponseForChange,
                            completed, userState);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// The given response handler is passed to the task along with completed, so the task can
        /// apply this item's result handling.
        /// </summary>
        private IQQueryTask GetSaveTaskCore(MediaAction action,
            IQResponseEventHandler responsed,
            SyncItemCompletedHandler completed, object userState)
        {
            // For Deleted, ToNode has no matching case, so the node carries only the id.
            AudioNode node = Record.ToNode(this.ItemState);

            IQPacket packet = new IQPacket(IQPacketType.set,
                new AudioQuery(action, node));

            return new DataItemIQQueryTask(this, packet, responsed, completed, userState);
        }

        void OnSaveRequestResponseForRemove(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.error)
            {
                string text = e.ErrorText;
                if (!string.IsNullOrEmpty(text))
                {
                    bool isNotFound =
                        text.StartsWith("content://", StringComparison.InvariantCultureIgnoreCase)
                        && text.EndsWith(" not found");

                    if (isNotFound)
                    {
                        e.State = IQResponseType.response;
                        AcceptChanges();
                    }
                }
            }
        }

        void OnSaveRequestResponseForChange(object sender, IQResponseEventArgs e)
        {
            // After a successful update the path is rebuilt from its parent folder, the record's
            // name and the old extension, so a.mp3 with Title set to b becomes b.mp3 in the same
            // folder.
            if (e.State == IQResponseType.response)
            {
                string ext = System.IO.Path.GetExtension(Record.path);
                string fileName = ConvertHelper.CombinePath(ConvertHelper.GetParentPath(Record.path),
                         Record.name + ext);
                // The record is changed only when the name actually differs, and the change goes
                // through BeginEdit and EndEdit before being accepted so it does not stay pending.
                if (fileName != Record.path)
                {
                    this.BeginEdit();
                    this.Record.path = fileName;
                    this.EndEdit();

                    this.AcceptChanges();
                }
            }
        }

        #endregion

        #region IEraseable Members
        /// <summary>
        /// Only marks the item deleted; nothing reaches the device until Save or GetSaveTask runs.
        /// </summary>
        public void Erase()
        {
            this.Delete();
        }

        #endregion

        #region Record

        /// <summary>
        /// Plain public fields copied to and from protocol nodes; fields the constructor leaves
        /// unset keep their defaults.
        /// </summary>
        public class MusicRecord : DataRecord
        {
            public int id;
            public string name;
            public string extension;
            public string path;
            public double duration;
            public long fileSize;
            /// <summary>
            /// Neither Load overload assigns this, so it stays empty unless set elsewhere.
            /// </summary>
            public string mimeType = string.Empty;
            public StorageMedium storeMedium;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public string album;
            public string artist;
            public string genre;
            public int year;
            public MediaType type = MediaType.Audio;
            public MediaCategoryType cateType = MediaCategoryType.Music;

            public MusicRecord()
            {
            }

            public MusicRecord(int newId, string fileName, string path, DateTime addedTime, DateTime modifiedTime)
            {
                this.id = newId;
                this.name = fileName;
                this.path = path;
                this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                this.addedTime = addedTime;
                this.modifiedTime = modifiedTime;
            }

            /// <summary>
            /// Overwrites every field it lists, and when the node's name is null or empty it falls
            /// back to the file name from the path without its extension.
            /// </summary>
            internal void Load(AudioNode node,
            MusicCategory album, MusicCategory artist, MusicCategory genre)
            {
                this.id = node.id;
                this.name = node.name;
                this.path = node.path;
                if (string.IsNullOrEmpty(node.name))
                {
                    this.name = System.IO.Path.GetFileNameWithoutExtension(node.path);
                }
                this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                this.duration = (double)node.duration / 1000;
                this.fileSize = node.size;
                this.addedTime = ConvertHelper.FromUnixTimestamp(node.addtime);
                this.modifiedTime = ConvertHelper.FromUnixTimestamp(node.lastmodified);

                // MusicCategory stores a null Title for the unknown placeholder, so these fields
                // can still become null here.
                this.album = album == null ? string.Empty : album.Title;
                this.artist = artist == null ? string.Empty : artist.Title;
                this.genre = genre == null ? string.Empty : genre.Title;

                this.year = node.year;
            }

            /// <summary>
            /// Categories that are missing or named UnknownCategory become empty strings, and the
            /// extension is recomputed only when a new path is given.
            /// </summary>
            internal void Load(MediaNode node)
            {
                this.id = node.id;

                if (!string.IsNullOrEmpty(node.name))
                {
                    this.name = node.name;
                }
                if (!string.IsNullOrEmpty(node.path))
                {
                    this.path = node.path;
                    this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                }
                this.duration = (double)node.duration / 1000;
                this.fileSize = node.size;
                this.addedTime = ConvertHelper.FromUnixTimestamp(node.addtime);
                this.modifiedTime = ConvertHelper.FromUnixTimestamp(node.lastmodified);

                this.album = (node.album != null && node.album.name != MusicCategory.UnknownCategory) ?
                    node.album.name : string.Empty;
                this.artist = (node.artist != null && node.artist.name != MusicCategory.UnknownCategory) ?
                    node.artist.name : string.Empty;
                this.genre = (node.genre != null && node.genre.name != MusicCategory.UnknownCategory) ?
                    node.genre.name : string.Empty;

                this.year = node.year;
            }

            #region ToNode Methods

            /// <summary>
            /// The id is always set. Added fills the file fields and then falls through to
            /// Modified, which sends the name, the non-null categories and the year; any other
            /// state yields a node with only the id.
            /// </summary>
            public AudioNode ToNode(DataItemState state)
            {
                AudioNode node = new AudioNode();
                node.id = id;
                switch (state)
                {
                    case DataItemState.Added:
                        node.name = name;
                        node.path = path;
                        node.duration = (long)(duration * 1000);
                        node.size = fileSize;
                        node.addtime = ConvertHelper.ToUnixTimestampMs(addedTime);
                        node.lastmodified = ConvertHelper.ToUnixTimestampMs(modifiedTime);
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.name = name;
                        // Only null is skipped, so an empty category string is still sent as a
                        // name.
                        if (album != null)
                        {
                            node.album = new MediaCategoryNode();
                            node.album.name = album;
                        }
                        if (artist != null)
                        {
                            node.artist = new MediaCategoryNode();
                            node.artist.name = artist;
                        }
                        if (genre != null)
                        {
                            node.genre = new MediaCategoryNode();
                            node.genre.name = genre;
                        }
                        node.year = year;
                        break;
                }
                return node;
            }

            #endregion
        }

        #endregion
    }
}
