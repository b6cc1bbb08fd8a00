/*
 * Keeps the photo folders and photos of an Android device in step with the desktop list. Load
 * starts a paged image request, and each page response lands in _ReadPageSyncHandler, which
 * rebuilds the folders and photos while keeping photos added on the desktop but not yet sent. Save
 * collects a save task for every changed photo in each folder into one multi-query task. ClearAll
 * sends a single remove request for all images. The _status field moves through Loading, Saving,
 * Loaded and Error as these requests start and their handlers run, and ResetSync returns it to
 * None and empties the list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
    class AndroidPhotoSync : IPhotoManager, IMobilePageReadSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IFavoriteManager, IMobileClearAll, IMediaCapacitability
    {
        #region Private Members

        private AndroidDevice _device;
        private PhotoFolderList _folders;
        private SyncState _status = SyncState.None;
        /// <summary>
        /// Extensions reported through SupportFileExtensions; the array is static, so every
        /// instance returns the same one.
        /// </summary>
        private static string[] s_supportExtensions = new string[] { "jpg", "jpeg", "gif", "png" };

        #endregion

        public AndroidPhotoSync(AndroidDevice device)
        {
            _device = device;
            // The folder list is given this sync object as its owner.
            _folders = new PhotoFolderList(this);
        }

        #region IPhotoManager Members
        IPhotoFolderList IPhotoManager.Folders
        {
            get { return _folders; }
        }
        #endregion

        #region Properties

        public AndroidDevice Device { get { return _device; } }
        public Session ProtocolSession { get { return _device.Session; } }
        public TransferCoordinator Transfers { get { return _device.Transfers; } }
        public PhotoFolderList FolderList { get { return _folders; } }
        public IFavorites Favorites { get { return null; } }
        public int PhotoCount
        {
            get
            {
                int count = 0;
                // Recounted on every read by summing each folder's item count, so the value
                // follows the list as it is at that moment.
                foreach (PhotoFolder folder in _folders) count += folder.Items.Count;
                return count;
            }
        }
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load | MobileSyncMethods.Save; } }
        public SyncState SyncState { get { return _status; } }
        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.ReadWrite | MobileSyncSupports.ReadWrite; } }
        public string[] SupportFileExtensions { get { return s_supportExtensions; } }
        public IEncodeParams EncodeParams { get { return null; } }
        public int SyncVersion { get { return _folders.SyncVersion; } }

        #endregion

        #region Basic Methods

        /// <summary>
        /// Resets only local state; no request is sent to the device.
        /// </summary>
        internal void ResetSync()
        {
            _status = SyncState.None;
            _folders.ListClear();
        }

        #endregion
        #region Load Methods

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Loads in pages of 50 with no per-page callback.
            return Load(50, null, callback, userState);
        }
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler callback, object userState)
        {
            // Set before the request starts, and left at Loading until the handler sees the last
            // page or an error.
            this._status = SyncState.Loading;
            // Every page response goes to _ReadPageSyncHandler, and the caller's page and
            // completion callbacks are passed along with it.
            return MediaRequests.LoadImages(_device.Session, pageSize, _ReadPageSyncHandler, pageComplated, callback, userState);
        }

        #endregion
        #region Save Methods

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            _status = SyncState.Saving;

            //Write
            MultiIQQueryTask task = new MultiIQQueryTask(_device.Session, _WriteCompleted, allCompleted, userState);
            foreach (PhotoFolder folder in _folders)
            {
                // Only photos returned by GetChanges get a task, so with nothing changed the
                // multi-query task starts with no queries.
                foreach (Photo photo in folder.Items.GetChanges())
                    task.Add(photo.GetSaveTask(itemCompleted, userState));
            }
            // The task is started here and also returned so the caller can follow or cancel it.
            task.Start();
            return task;
        }
        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            return Save(allCompleted, null, userState);
        }

        #endregion
        #region Write Event Handle

        private void _WriteCompleted(object sender, SyncCompletedEventArgs e)
        {
            // On any other result the status stays Saving.
            if (e.Result == SyncResult.Success) _status = SyncState.Loaded;
        }

        #endregion
        #region Read Event Handle

        /// <summary>
        /// On the first page every photo is taken out of its folder, and those added on the desktop
        /// are set aside. Device nodes are then matched to folders by id or by parent path and
        /// added as photos. The set-aside photos go back into their own folders. On the last page
        /// any device folder left with no photos is dropped.
        /// </summary>
        private void _ReadPageSyncHandler(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                ImageResponse response = e.GetResponse<ImageResponse>();

                // Both maps are built fresh for each page, so on later pages they start empty:
                // folders are matched only through _folders.Find, and no set-aside photos exist.
                Dictionary<int, PhotoFolder> folderDic = new Dictionary<int, PhotoFolder>();
                Dictionary<string, Photo> photoDic = new Dictionary<string, Photo>();
                if (response.IsFirstPage)
                {
                    //改变项目状态，以便在同步服务器时不会删除用户添加的项目
                    foreach (PhotoFolder folder in _folders)
                    {
                        // Folders with id 0 are left out of the map, and a later folder with a
                        // duplicate id does not replace the first.
                        if (folder.Id != 0) if (!folderDic.ContainsKey(folder.Id)) folderDic.Add(folder.Id, folder);

                        //Remove all of mobile photos, then add response photos.
                        //Otherwise, your photo data may be dirty
                        for (int i = folder.Items.Count - 1; i >= 0; i--)
                        {
                            // Walks backwards so that ListRemoveAt does not shift indices still to
                            // be visited.
                            Photo photo = (Photo)folder.Items[i];
                            folder.Items.ListRemoveAt(i);

                            // Only desktop-added photos are kept, keyed by lower-cased path so
                            // that matching a device path ignores case.
                            if (photo.IsNewAdded) photoDic.Add(photo.Path.ToLower(), photo);
                        }
                    }
                }

                //Add response datas photos.
                if (response.items != null)
                {
                    foreach (ImageNode node in response.items)
                    {
                        // Nodes with no folder, a folder id of 0 or an empty path are skipped.
                        if (node.folder == null) continue;
                        if (node.folder.id == 0) continue;
                        if (String.IsNullOrEmpty(node.path)) continue;

                        int id = node.folder.id;
                        PhotoFolder folder;
                        if (folderDic.TryGetValue(id, out folder))
                        {
                            // Setting Title also rewrites the folder path, and AcceptChanges
                            // afterwards keeps this refresh from counting as a pending change on
                            // the next Save.
                            folder.BeginEdit();
                            folder.Id = id;
                            folder.Title = node.folder.name;
                            folder.EndEdit();
                            folder.AcceptChanges();
                        }
                        else
                        {
                            string folderPath = ConvertHelper.GetParentPath(node.path);
                            if (String.IsNullOrEmpty(folderPath)) continue;

                            // An existing folder found by path is used as is: its id and title are
                            // not refreshed, and it is not added to the id map.
                            folder = _folders.Find(folderPath);
                            if (folder == null)
                            {
                                // Registering the new folder under its id lets later nodes in the
                                // same page take the branch above.
                                folder = new PhotoFolder(this, node.folder, folderPath);
                                _folders.ListAdd(folder);
                                folder.AcceptChanges();
                                folderDic.Add(id, folder);
                            }
                        }
                        if (folder != null)
                        {
                            // A folder that receives a device photo loses its new-added flag,
                            // which makes it eligible for removal on the last page if it ends up
                            // empty.
                            folder.SetNewAdded(false);
                            Photo photo;
                            // When a set-aside desktop photo has the same path, only its new flag
                            // is cleared, so no duplicate photo is created; it returns to its
                            // folder below.
                            if (photoDic.TryGetValue(node.path.ToLower(), out photo))
                            {
                                photo.ClearNewFlag();
                            }
                            else
                            {
                                photo = new Photo(folder, node);
                                folder.Items.ListAdd(photo);
                                // Accepted at once so that GetChanges does not report device
                                // photos on the next Save.
                                photo.AcceptChanges();
                            }
                        }
                    }

                    //如果photoList没有清空，则将原有的图片跟随新的文件夹添加到文件夹中
                    if (response.IsFirstPage)
                    {
                        // Set-aside desktop pictures return to their own folders. If the first
                        // page has no items list, they are returned in the branch below.
                        foreach (Photo photo in photoDic.Values)
                        {
                            // Puts each set-aside photo back into the folder it had before the
                            // items were cleared.
                            photo.Folder.Items.ListAdd(photo);
                        }
                    }

                    //检查是否丢失了的文件夹或是移动了文件夹
                    if (response.IsLastPage)
                    {
                        //Solution for some android device can't be return the same external folder id
                        PhotoFolder defer = null;
                        // When no folders exist at all, an External folder at the sdcard root is
                        // found or created, and it is exempt from the removal loop below.
                        if (_folders.Count == 0)
                        {
                            string folderPath = _device.StorageInfos.sdcardRoot;
                            defer = _folders.Find(folderPath);
                            if (defer == null)
                            {
                                defer = new PhotoFolder(this, folderPath, FolderCategory.External);
                                _folders.Add(defer);
                            }
                        }

                        //Remove folder if folder not found in mobile
                        for (int i = _folders.Count - 1; i >= 0; i--)
                        {
                            PhotoFolder folder = (PhotoFolder)_folders[i];
                            if (folder == defer) continue;
                            // Device folders with no photos are dropped, while desktop-added
                            // folders are kept even when empty; this check runs only when the last
                            // page carries an items list.
                            if (!folder.IsNewAdded && folder.Items.Count == 0)
                            {
                                _folders.ListRemoveAt(i);
                            }
                        }
                    }
                }
                else if (response.IsFirstPage)
                {
                    foreach (Photo photo in photoDic.Values)
                    {
                        photo.Folder.Items.ListAdd(photo);
                    }
                }
                // Completion is read from the event arguments, not from the response's own
                // last-page flag.
                if (e.IsLastPage)
                {
                    _status = SyncState.Loaded;
                }
            }
            else
            {
                // Any state other than a response marks the whole load as failed, and photos
                // already merged from earlier pages stay in place.
                _status = SyncState.Error;
            }
        }

        #endregion
        #region Clear IQ Logical

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // A single set packet asks the device to remove all image media.
            IQPacket packet = new IQPacket(IQPacketType.set, new MediaIQQuery("image", MediaAction.remove));
            return this._device.Session.SendIQPacket(packet, _ClearIQResponseHandler, completed, userState);
        }
        private void _ClearIQResponseHandler(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // The local list is cleared only after the device answers with a response; on any
                // other state nothing changes.
                _folders.ListClear();
                _status = SyncState.Loaded;
            }
        }

        #endregion

        public void MarkNeedClearAll(bool needClearAll)
        {
        }
    }
}
