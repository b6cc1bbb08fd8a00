/*
 * Models photos on an Android device and the folder and photo lists that hold them. Each photo's
 * fields live in a PhotoRecord, which is filled from device image nodes or media-scan results and
 * turned back into an image node when a change is saved. GetSaveTask picks a remove or update IQ
 * "set" query from the item's edit state, and the response handlers then adjust local state. Write
 * uploads file content through the sync manager's transfer queue, and its completion handler loads
 * the scan result before calling the caller's handler. The lists find items by linear search, and
 * PhotoList bumps the folder list version whenever a photo is committed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;

using AndroidApps;
using ZALRELIN.Device.Android.Protocols;
using Packets = ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android {
    /// <summary>
    /// A photo bound to its PhotoFolder, which supplies the sync manager used for every request and
    /// transfer; the data itself is kept in the base class's Record.
    /// </summary>
    public class Photo : DataItem<Photo.PhotoRecord>, IPhoto, IMedia, IDataItem, IObjectIdKeyDataItem, IMobileItemSync {
        private PhotoFolder folder;
        /// <summary>
        /// MediaFlags for this photo: New is set by the detail constructor and cleared by cp_writed
        /// or ClearNewFlag, and ReadOnly is held only while a Write transfer is running.
        /// </summary>
        private MediaFlags attributes;

        /// <summary>
        /// Builds a photo from an image node the device sent; attributes keep their default value
        /// here, unlike the other constructor, which marks the photo New.
        /// </summary>
        public Photo(PhotoFolder folder, Packets.ImageNode node) {
            this.folder = folder;
            this.Record.FromNode(node);
        }

        /// <summary>
        /// PhotoList.Add calls this with id 0 for a photo created locally, so it starts marked New
        /// and has no device id.
        /// </summary>
        public Photo(PhotoFolder folder, int id, string name, string path, DateTime addedTime, DateTime modifiedTime) {
            attributes = MediaFlags.New;
            this.folder = folder;
            this.Record = new PhotoRecord(id, name, path, addedTime, modifiedTime);
        }

        object IObjectIdKeyDataItem.Id {
            get { return this.Record.id; }
        }

        public PhotoFolder Folder {
            get { return folder; }
        }

        public int Id {
            get { return this.Record.id; }
        }

        public bool IsUploading {
            // True while the id is still 0, as set by PhotoList.Add; Load replaces it with the id
            // from the media scan result.
            get { return this.Record.id == 0;}
        }

        public string Title {
            get { return this.Record.name; }
            // The name is the only field ToNode sends for a Modified item, and op_update rebuilds
            // the path from it after the device confirms.
            set { this.Record.name = value; }
        }

        public string Extension {
            get { return this.Record.extension; }
        }

        public string Path {
            get { return this.Record.path; }
        }

        public long Size {
            get { return this.Record.filesize; }
        }

        public DateTime AddedTime {
            get { return this.Record.addedTime; }
        }

        public DateTime ModifiedTime {
            get { return this.Record.modifiedTime; }
        }

        public PhotoOrientation Orientation {
            get { return this.Record.orientation; }
        }

        public StorageMedium StoreMedium {
            get { return this.Record.storeMedium; }
        }

        public MediaType MediaType {
            get { return this.Record.type; }
        }

        public bool IsNewAdded {
            get { return (attributes & MediaFlags.New) == MediaFlags.New; }
        }

        public MediaFlags Attributes {
            get { return attributes; }
        }

        public MediaCategoryType Category {
            get { return MediaCategoryType.Photo; }
        }

        /// <summary>
        /// Fills the record from a media scan result; an empty name or path keeps the current
        /// value, and the extension is recomputed only with the path, so "/x/a.JPG" gives "JPG".
        /// Scan times are read as Unix seconds.
        /// </summary>
        public void Load(Packets.MediaScanResponse.MediaNode node) {
            this.Record.id = node.id;
            if (!String.IsNullOrEmpty(node.name))
                this.Record.name = node.name;
            if (!String.IsNullOrEmpty(node.path)) {
                this.Record.path = node.path;
                this.Record.extension = System.IO.Path.GetExtension(node.path).TrimStart('.');
            }
            this.Record.filesize = node.size;
            this.Record.addedTime = ConvertHelper.FromUnixSeconds(node.addtime);
            this.Record.modifiedTime = ConvertHelper.FromUnixSeconds(node.lastmodified);
        }

        /// <summary>
        /// Returns null, and starts nothing, when GetSaveTask has no request to send.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            IQQueryTask task = this.GetSaveTask(completed, userState);
            if (task != null)
                task.Start(this.folder.SyncManager.ProtocolSession);
            return task;
        }

        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState) {
            IQQueryTask task = null;
            // Any other state, Added and Unchanged included, yields a null task.
            switch (this.ItemState) {
                case DataItemState.Deleted:
                    // A photo with id 0 has no device id to remove, so its deletion is accepted
                    // locally and reported to the caller at once as a successful Delete, with a
                    // null task returned.
                    if (this.Id != 0)
                        task = this.CreateSyncMediaTask(Packets.MediaAction.remove, this.op_remove, completed, userState);
                    else {
                        this.AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
                    }
                    break;
                case DataItemState.Modified:
                    // A Modified photo with id 0 gets no task and keeps its pending changes.
                    if (this.Id != 0)
                        task = this.CreateSyncMediaTask(Packets.MediaAction.update, this.op_update, completed, userState);
                    break;
            }
            return task;
        }

        private IQQueryTask CreateSyncMediaTask(Packets.MediaAction action, IQResponseEventHandler result, SyncItemCompletedHandler completed, object userState) {
            // ToNode uses the current state, so a remove query carries only the id and an update
            // query carries the id and name.
            IQPacket packet = new IQPacket(Packets.IQPacketType.set, new Packets.ImageQuery(action, this.Record.ToNode(this.ItemState)));
            return new DataItemIQQueryTask(this, packet, result, completed, userState);
        }

        private void op_remove(object sender, IQResponseEventArgs e) {
            if (e.State == Packets.IQResponseType.error) {
                String error = e.ErrorText;
                if (!String.IsNullOrEmpty(error)) {
                    bool deleted = error.StartsWith("content://", StringComparison.InvariantCultureIgnoreCase) && error.EndsWith(" not found");
                    if (deleted) {
                        // Turning the error into a response lets later readers of e see success,
                        // and AcceptChanges commits the local deletion.
                        e.State = Packets.IQResponseType.response;
                        this.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// After a confirmed rename, the stored path still holds the old file name, so it is
        /// rebuilt from the parent folder, the new name and the old extension.
        /// </summary>
        private void op_update(object sender, IQResponseEventArgs e) {
            if (e.State == Packets.IQResponseType.response) {
                // GetExtension keeps the dot, so renaming "img1.jpg" to "beach" yields "beach.jpg"
                // in the same parent folder.
                String ext = System.IO.Path.GetExtension(this.Record.path);
                String newPath = ConvertHelper.CombinePath(ConvertHelper.GetParentPath(this.Record.path), this.Record.name + ext);
                if (newPath != this.Record.path) {
                    // The path change is wrapped in an edit and accepted at once, so it is
                    // committed and not left as a further change to save.
                    this.BeginEdit();
                    this.Record.path = newPath;
                    this.EndEdit();
                    this.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Stream.Length needs a seekable stream. The caller's handler is stored in task.Tag
        /// because the transfer reports to cp_writed, which forwards to it.
        /// </summary>
        public IAsyncTask Write(Stream fileStream, SyncCompletedHandler completed, object userState) {
            this.Record.filesize = fileStream.Length;
            this.attributes |= MediaFlags.ReadOnly;
            SendMediaTransferItem task = this.folder.SyncManager.Transfers.AddMediaFileTask(fileStream, this.Path, false, this.cp_writed, userState);
            task.Tag = completed;
            return task;
        }

        /// <summary>
        /// The New and ReadOnly flags are cleared whether or not the transfer succeeded, and the
        /// caller's handler always gets the same event args.
        /// </summary>
        private void cp_writed(object sender, SyncCompletedEventArgs e) {
            SendMediaTransferItem task = (SendMediaTransferItem) sender;
            this.attributes &= ~MediaFlags.New;
            this.attributes &= ~MediaFlags.ReadOnly;
            if (e.Result == SyncResult.Success) {
                // On success, a photo with pending changes, such as one made by PhotoList.Add,
                // takes its id, name, path, size and times from the scan result when one came
                // back, and is then accepted.
                if (this.ItemState != DataItemState.Unchanged) {
                    if (task.ScanResult != null && task.ScanResult.mediascanner != null)
                        this.Load(task.ScanResult.mediascanner);
                    this.AcceptChanges();
                }
            }
            SyncCompletedHandler userCompleted = task.Tag as SyncCompletedHandler;
            if (userCompleted != null)
                userCompleted(this, e);
        }

        /// <summary>
        /// The thumbnail request is keyed by both the device id and the path, so a photo with id 0
        /// still sends its path.
        /// </summary>
        public IAsyncTask GetThumbnail(Stream stream, Size resolution, SyncCompletedHandler completed, object userState) {
            return this.folder.SyncManager.Transfers.AddReceiveThumbnailTask(this.Id, resolution, this.Path, stream, false, Packets.ThumbnailType.image, completed, userState);
        }

        public IAsyncTask Read(Stream destStream, SyncCompletedHandler completed, object userState) {
            return this.folder.SyncManager.Transfers.AddReceiveTask(this.Path, destStream, false, completed, userState);
        }

        public IAsyncTask Read(string destPath, SyncCompletedHandler completed, object userState) {
            return this.folder.SyncManager.Transfers.AddReceiveFileTask(this.Path, destPath, completed, userState);
        }

        /// <summary>
        /// Opens the file through the device file manager by path, bypassing the transfer queue.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options) {
            return this.folder.SyncManager.Device.FileManager.Open(this.Path, mode, options);
        }

        /// <summary>
        /// Calls the base Delete; the device remove request is built later by GetSaveTask for the
        /// Deleted state.
        /// </summary>
        public void Erase() {
            this.Delete();
        }

        internal void ClearNewFlag() {
            this.attributes &= ~MediaFlags.New;
        }

        /// <summary>
        /// Plain field holder for a photo; type starts as Image, and orientation is set only by
        /// FromNode, cast from the node's numeric value.
        /// </summary>
        public class PhotoRecord : DataRecord {
            public int id;
            public String name;
            public String extension;
            public String path;
            public long filesize;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public MediaType type = MediaType.Image;
            public PhotoOrientation orientation;
            public StorageMedium storeMedium;

            public PhotoRecord() {
            }

            public PhotoRecord(int id, String name, String path, DateTime addedTime, DateTime modifiedTime) {
                this.id = id;
                this.name = name;
                this.path = path;
                // The extension is stored without its dot, so "pic.jpeg" gives "jpeg" and a path
                // with no extension gives an empty string.
                this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                this.addedTime = addedTime;
                this.modifiedTime = modifiedTime;
            }

            public void FromNode(Packets.ImageNode node) {
                this.id = node.id;
                this.name = node.name;
                this.path = node.path;
                this.extension = System.IO.Path.GetExtension(node.path).TrimStart('.');
                this.filesize = node.size;
                this.orientation = (PhotoOrientation)node.orientation;
                // Node times are read with FromUnixTimestamp, while ToNode writes milliseconds and
                // Load reads seconds.
                this.addedTime = ConvertHelper.FromUnixTimestamp(node.addtime);
                this.modifiedTime = ConvertHelper.FromUnixTimestamp(node.lastmodified);
            }

            /// <summary>
            /// The id is always sent; Added sends every field with times in Unix milliseconds,
            /// Modified sends only the name, and other states send the id alone.
            /// </summary>
            public Packets.ImageNode ToNode(DataItemState state) {
                Packets.ImageNode node = new Packets.ImageNode();
                node.id = this.id;
                switch (state) {
                    case DataItemState.Added:
                        node.path = this.path;
                        node.size = this.filesize;
                        node.orientation = (Packets.ImageOrientation)this.orientation;
                        node.addtime = ConvertHelper.ToUnixMilliseconds(this.addedTime);
                        node.lastmodified = ConvertHelper.ToUnixMilliseconds(this.modifiedTime);
                        node.name = this.name;
                        break;
                    case DataItemState.Modified:
                        node.name = this.name;
                        break;
                }
                return node;
            }
        }
    }

    public class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList, System.Collections.ICollection, System.Collections.IEnumerable {
        private AndroidPhotoSync medium;

        internal PhotoFolderList(AndroidPhotoSync medium) {
            this.medium = medium;
        }

        IPhotoFolder IPhotoFolderList.CameraFolder {
            get { return this.CameraFolder; }
        }

        /// <summary>
        /// Returns the first Camera folder; if none exists, one is made at "DCIM/Camera" under the
        /// card root, added and accepted, so this getter can change the list.
        /// </summary>
        public PhotoFolder CameraFolder {
            get {
                foreach (PhotoFolder photoDir in this) {
                    if (photoDir.Category == FolderCategory.Camera)
                        return photoDir;
                }
                PhotoFolder folder = new PhotoFolder(medium, ConvertHelper.CombinePath(medium.Device.StorageInfos.Card.RootPath, "DCIM/Camera"), FolderCategory.Camera, FolderAttributes.None | FolderAttributes.None);
                this.ListAdd(folder);
                folder.AcceptChanges();
                return folder;
            }
        }

        public IPhotoFolder Add(String path, FolderCategory category) {
            // Unlike CameraFolder, the folder goes through Add and is not accepted, so it keeps
            // whatever state the base gives new items.
            PhotoFolder folder = new PhotoFolder(medium, path, category, FolderAttributes.None | FolderAttributes.None | FolderAttributes.None);
            this.Add(folder);
            return folder;
        }

        /// <summary>
        /// Each Find returns the first match in list order, or null.
        /// </summary>
        public PhotoFolder Find(FolderCategory id) {
            foreach (PhotoFolder item in this) {
                if (item.Category == id)
                    return item;
            }
            return null;
        }
        
        public PhotoFolder Find(int id) {
            foreach (PhotoFolder item in this) {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        public PhotoFolder Find(String path) {
            foreach (PhotoFolder item in this) {
                // Paths are compared case-insensitively, so "/SDCard/DCIM" matches "/sdcard/dcim".
                if (String.Compare(item.Path, path, true) == 0)
                    return item;
            }
            return null;
        }

        IPhotoFolder IPhotoFolderList.Find(string path) {
            return this.Find(path);
        }

        IPhotoFolder IPhotoFolderList.this[int index] {
            get {
                return base[index];
            }
        }

        void IPhotoFolderList.Clear() {
            base.Clear();
        }

        bool IPhotoFolderList.Remove(IPhotoFolder item) {
            return base.Remove(item);
        }

        void IPhotoFolderList.RemoveAt(int index) {
            base.RemoveAt(index);
        }
    }

    public class PhotoList : DataItemList<Photo, IPhoto>, IPhotoList, System.Collections.ICollection, System.Collections.IEnumerable {
        private PhotoFolder folder;

        public PhotoList(PhotoFolder folder) {
            this.folder = folder;
        }

        /// <summary>
        /// Each committed photo raises the sync manager's folder list version after the base
        /// handling runs.
        /// </summary>
        protected override void OnItemCommited(DataItemCommitedEventArgs e) {
            base.OnItemCommited(e);
            this.folder.SyncManager.FolderList.IncVersion();
        }

        public IPhoto Add(String fileName) {
            String filePath = ConvertHelper.CombinePath(this.folder.Path, fileName);
            // The title is the file name without its extension and both times are local
            // DateTime.Now, so "a.jpg" becomes title "a" with id 0 under the folder path.
            Photo item = new Photo(this.folder, 0, Path.GetFileNameWithoutExtension(fileName), filePath, DateTime.Now, DateTime.Now);
            this.Add(item);
            return item;
        }

        public Photo Find(object id) {
            foreach (Photo item in this) {
                // Int32.Equals(object) matches only a boxed int, so Find(5L) or Find("5") returns
                // null even when a photo has id 5.
                if (item.Id.Equals(id))
                    return item;
            }
            return null;
        }

        IPhoto IPhotoList.Find(object id) {
            return this.Find(id);
        }

        IPhoto IPhotoList.this[int index] {
            get { return base[index]; }
        }

        void IPhotoList.Clear() {
            base.Clear();
        }

        bool IPhotoList.Remove(IPhoto item) {
            return base.Remove(item);
        }

        void IPhotoList.RemoveAt(int index) {
            base.RemoveAt(index);
        }
    }
}
