/*
 * Represents one video on an Android device and sends its changes and file transfers through the
 * device session. A Video holds its field values in a nested VideoRecord and keeps its MediaFlags
 * outside that record. Records are filled either from a VideoNode listing or from a media-scan
 * result after an upload. GetSaveTask looks at ItemState to build a remove or update query, and
 * that query is turned into a packet by VideoRecord.ToNode. Write, Read, GetThumbnail and Open
 * hand the item's Path to the device's transfer queue or file manager.
 */
#region

using System;
using System.Drawing;
using System.IO;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

#endregion

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// A video on the phone, wrapping a VideoRecord that holds the committed field values; the
    /// MediaFlags in attributes are kept outside the record.
    /// </summary>
    public class Video : DataItem<Video.VideoRecord>, IVideo
    {
        /// <summary>
        /// The owning folder, which gives access to the manager, the session and the device's
        /// transfer and file services.
        /// </summary>
        private readonly VideoFolder folder;
        /// <summary>
        /// Status flags for the item, such as New and ReplaceFileOfItem, which are set and cleared
        /// outside the record.
        /// </summary>
        private MediaFlags attributes;

        public Video(VideoFolder folder, VideoNode node)
        {
            this.folder = folder;
            Record = new VideoRecord(node);
        }

        /// <summary>
        /// Builds an item that is not on the device yet: VideoList.Add passes 0 as the id, so
        /// IsUploading stays true until a scan or listing gives a real id.
        /// </summary>
        public Video(VideoFolder folder, int id, string name, string path, DateTime addedTime, DateTime modifiedTime)
        {
            this.folder = folder;
            Record.id = id;
            Record.name = name;
            Record.path = path;
            // Takes the extension without its dot, so "clip.mp4" gives "mp4".
            Record.extension = System.IO.Path.GetExtension(path).TrimStart('.');
            Record.addedTime = addedTime;
            Record.modifyTime = modifiedTime;
            attributes = MediaFlags.New;
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

        public VideoFolder Folder
        {
            get { return folder; }
        }

        public int Id
        {
            get { return Record.id; }
        }

        public bool IsUploading
        {
            // An id of 0 marks an item that the device has not assigned an id yet, such as one
            // made through VideoList.Add.
            get { return Record.id == 0; }
        }

        public string Title
        {
            get { return Record.name; }
            set { Record.name = value; }
        }

        public string Extension
        {
            get { return Record.extension; }
        }

        public string Path
        {
            get { return Record.path; }
        }

        public long Size
        {
            get { return Record.filesize; }
        }

        public DateTime AddedTime
        {
            get { return Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifyTime; }
        }

        public double Duration
        {
            get { return Record.duration; }
        }

        public Size Resolution
        {
            get { return Record.resolution; }
        }

        public StorageMedium StoreMedium
        {
            get { return Record.storeMedia; }
        }

        public MediaType MediaType
        {
            get { return Record.type; }
        }

        public MediaFlags Attributes
        {
            get { return attributes; }
        }

        public MediaCategoryType Category
        {
            get { return Record.cateType; }
        }

        public String MimeType
        {
            get { return String.Empty; }
        }

        public String Artist
        {
            get { return String.Empty; }
        }

        public String Album
        {
            get { return String.Empty; }
        }

        public String Genre
        {
            get { return String.Empty; }
        }

        public int Year
        {
            get { return 0; }
        }

        /// <summary>
        /// Refreshes the record from a media-scan result without committing it; the upload callback
        /// in Write calls AcceptChanges afterwards.
        /// </summary>
        public void Load(MediaScanResponse.MediaNode node)
        {
            Record.id = node.id;
            // An empty name or path in the scan result keeps the current value instead of clearing
            // it.
            if (!String.IsNullOrEmpty(node.name))
            {
                Record.name = node.name;
            }
            if (!String.IsNullOrEmpty(node.path))
            {
                Record.path = node.path;
                Record.extension = System.IO.Path.GetExtension(node.path).TrimStart('.');
            }
            Record.filesize = node.size;
            // The device reports milliseconds and the record stores seconds, so 90500 becomes
            // 90.5.
            Record.duration = node.duration / 1000.0;
            Record.resolution = ConvertHelper.ParseSize(node.resolution);
            Record.addedTime = ConvertHelper.FromUnixTimestamp(node.addtime);
            Record.modifyTime = ConvertHelper.FromUnixTimestamp(node.lastmodified);
        }

        /// <summary>
        /// Replaces the whole record with a fresh listing, clears New, and commits so the item no
        /// longer counts as changed.
        /// </summary>
        public void Load(VideoNode node)
        {
            Record = new VideoRecord(node);
            attributes &= ~MediaFlags.New;
            AcceptChanges();
        }

        public void ResetNewAdded()
        {
            attributes &= ~MediaFlags.New;
        }

        /// <summary>
        /// Starts the save query on the manager's session; for states that need no device round
        /// trip, the returned task is null.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = GetSaveTask(completed, userState);
            if (task != null)
            {
                task.Start(folder.Manager.Session);
            }
            return task;
        }

        /// <summary>
        /// Only Deleted and Modified items with a device id get a query task. A deleted item with
        /// id 0 is committed at once and reported as a successful Delete, and every other case
        /// returns null without calling completed.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.Deleted:
                    {
                        if (Id != 0)
                        {
                            // The remove query carries only the id, because ToNode fills no other
                            // fields for the Deleted state.
                            return GetTask(MediaAction.remove, delegate(object sender, IQResponseEventArgs e)
                                {
                                    if (e.State == IQResponseType.error)
                                    {
                                        string text = e.ErrorText;
                                        if (!String.IsNullOrEmpty(text))
                                        {
                                            // error text content: content://media/external/video/media/3407 not found
                                            bool isNotFound = text.StartsWith("content://", StringComparison.InvariantCultureIgnoreCase) &&
                                                              text.EndsWith(" not found");
                                            // When the device reports that the content URI is not
                                            // found, the video is already gone, so the error is
                                            // turned into a success and the deletion is committed.
                                            if (isNotFound)
                                            {
                                                // Treats this error as successful.
                                                e.State = IQResponseType.response;
                                                AcceptChanges();
                                            }
                                        }
                                    }
                                }, completed, userState);
                        }

                        // Reached only when Id is 0: the item never reached the device, so it is
                        // dropped locally with no query.
                        AcceptChanges();
                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
                        }
                        break;
                    }

                case DataItemState.Modified:
                    {
                        if (Id != 0)
                        {
                            // The update query sends only the id and the new name; the local path
                            // is fixed up once the device answers.
                            return GetTask(MediaAction.update, delegate(object sender, IQResponseEventArgs e)
                                {
                                    if (e.State == IQResponseType.response)
                                    {
                                        // Determine whether the file extension is changed.
                                        string fileExtension = System.IO.Path.GetExtension(Record.path);
                                        // Keeps the folder and old extension and swaps in the new
                                        // name, so "/sdcard/Movies/a.mp4" renamed to "b" becomes
                                        // "/sdcard/Movies/b.mp4".
                                        string newPath = ConvertHelper.CombinePath(ConvertHelper.GetParentPath(Record.path), Record.name + fileExtension);
                                        if (newPath != Record.path)
                                        {
                                            // The path change is wrapped in BeginEdit/EndEdit and
                                            // then committed, so the local rename matches the
                                            // device without leaving the item marked modified.
                                            BeginEdit();
                                            try
                                            {
                                                Record.path = newPath;
                                            }
                                            finally
                                            {
                                                EndEdit();
                                            }
                                            AcceptChanges();
                                        }
                                    }
                                }, completed, userState);
                        }

                        break;
                    }
            }

            return null;
        }

        private IQQueryTask GetTask(MediaAction operationType, IQResponseEventHandler handler, SyncItemCompletedHandler completed, object userState)
        {
            // ItemState decides which fields go into the node: all of them for Added, only the
            // name for Modified, only the id otherwise.
            VideoNode node = Record.ToNode(ItemState);
            IQPacket packet = new IQPacket(IQPacketType.set, new VideoQuery(operationType, node));
            return new DataItemIQQueryTask(this, packet, handler, completed, userState);
        }

        /// <summary>
        /// Uploads new content for this item's Path. The size is read from sourceStream.Length
        /// before the transfer starts, which requires a stream that supports Length.
        /// </summary>
        public IAsyncTask Write(Stream sourceStream, SyncCompletedHandler completed, object userState)
        {
            // Marks the item as having its file replaced while the transfer runs; the callback
            // below clears this flag.
            this.attributes |= MediaFlags.ReplaceFileOfItem;
            Record.filesize = sourceStream.Length;
            SendMediaTransferItem task = folder.Manager.Device.Transfers.AddMediaFileTask(
                                        sourceStream,
                                        Path,
                                        false,
                                        delegate(object sender, SyncCompletedEventArgs e)
                                            {
                                                SendMediaTransferItem sender2 = (SendMediaTransferItem)sender;
                                                // New and ReplaceFileOfItem are cleared whatever the
                                                // transfer result is.
                                                attributes &= ~MediaFlags.New;
                                                attributes &= ~MediaFlags.ReplaceFileOfItem;
                                                if (e.Result == SyncResult.Success)
                                                {
                                                    // A detached item is no longer in a list, so its
                                                    // record is not refreshed or committed.
                                                    if (ItemState != DataItemState.Detached)
                                                    {
                                                        if (sender2.ScanResult.mediascanner != null)
                                                        {
                                                            Load(sender2.ScanResult.mediascanner);
                                                        }
                                                        AcceptChanges();
                                                    }
                                                }
                                                // The caller's handler travels in the task's Tag,
                                                // which is set right after the task is created, and
                                                // is called after the item's own bookkeeping.
                                                SyncCompletedHandler handler2 = sender2.Tag as SyncCompletedHandler;
                                                if (handler2 != null)
                                                {
                                                    handler2(this, e);
                                                }
                                            }, userState);
            task.Tag = completed;
            return task;
        }

        public IAsyncTask GetThumbnail(Stream stream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Requests a thumbnail by both id and path, with the video thumbnail type, and writes
            // it into the given stream.
            return folder.Manager.Device.Transfers.AddReceiveThumbnailTask(Id, resolution, Path, stream, false, ThumbnailType.video, completed, userState);
        }

        public IAsyncTask Read(Stream destStream, SyncCompletedHandler completed, object userState)
        {
            return folder.Manager.Device.Transfers.AddReceiveTask(Path, destStream, false, completed, userState);
        }

        public IAsyncTask Read(string destPath, SyncCompletedHandler completed, object userState)
        {
            return folder.Manager.Device.Transfers.AddReceiveFileTask(Path, destPath, completed, userState);
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return folder.Manager.Device.FileManager.Open(Path, mode, options);
        }

        #region Nested type: VideoRecord

        /// <summary>
        /// Field values of a video in the form kept locally; ToNode turns them back into the wire
        /// node for a query.
        /// </summary>
        public class VideoRecord : DataRecord
        {
            public int id;
            public String name;
            public String extension;
            public String path;
            public long filesize;
            public DateTime addedTime;
            public DateTime modifyTime;
            public double duration;
            public Size resolution;
            public StorageMedium storeMedia;
            /// <summary>
            /// New records default to the Video media type and the Movie category.
            /// </summary>
            public MediaType type = MediaType.Video;
            public MediaCategoryType cateType = MediaCategoryType.Movie;

            public VideoRecord()
            {
            }

            public VideoRecord(VideoNode node)
            {
                id = node.id;
                name = node.name;
                path = node.path;
                extension = System.IO.Path.GetExtension(node.path).TrimStart('.');
                filesize = node.size;
                if (node.folder != null)
                {
                    // A listing whose folder has id 3 is categorised as CameraVideo; all others
                    // stay Movie.
                    if (node.folder.id == 3)
                    {
                        cateType = MediaCategoryType.CameraVideo;
                    }
                }
                duration = node.duration / 1000.0;
                resolution = ConvertHelper.ParseSize(node.resolution);
                // Records built from a listing are always set to internal storage.
                storeMedia = StorageMedium.Internal;
                addedTime = ConvertHelper.FromUnixTimestamp(node.addtime);
                modifyTime = ConvertHelper.FromUnixTimestamp(node.lastmodified);
            }

            /// <summary>
            /// Builds the node sent to the device for the given item state; the id is always
            /// included.
            /// </summary>
            public VideoNode ToNode(DataItemState state)
            {
                VideoNode node = new VideoNode();
                node.id = id;
                switch (state)
                {
                    case DataItemState.Added:
                        {
                            node.path = path;
                            node.size = filesize;
                            // Converts seconds back to milliseconds, so 90.5 becomes 90500; any
                            // fraction below a millisecond is cut off by the cast.
                            node.duration = (long)(duration * 1000);
                            node.resolution = ConvertHelper.FormatSize(resolution);
                            node.addtime = ConvertHelper.ToUnixTimestampMs(addedTime);
                            node.lastmodified = ConvertHelper.ToUnixTimestampMs(modifyTime);
                            node.name = name;
                            break;
                        }

                    case DataItemState.Modified:
                        {
                            // A modified item sends only its name, so renaming is the only edit
                            // this node carries.
                            node.name = name;
                            break;
                        }
                }
                return node;
            }
        }

        #endregion
    }
}
