/*
 * Builds and runs the video part of a device-to-device transfer, grouped by source video folder.
 * Init lists the non-null videos of every folder except recordings and adds their sizes to
 * needSpace. When the destination's videos will be cleared, it subtracts their size. Transfer
 * loads the destination library and clears it if asked. For each source folder it then finds or
 * creates a matching destination folder and copies each video into it through TransSingleMovie and
 * TransferMedia. Sub-items are read through CurrentIndex in the same folder-and-item order Init
 * added them, and rootTask.IsCanceled is checked between videos.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using System.IO;
using A;

namespace MobileTrans
{
    public class TransferVideoListItem : TransferMediaListItem
    {
        public TransferVideoListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask)
            : base(initialID, srcDevice, dstDevice, rootTask)
        {
            listType = MobileTrans.UI.TransferContent.kTransferContent_Video;
        }

        #region RootTransferItem members
        
        /// <summary>
        /// SubItems are added folder by folder in source order. TransferMovie later relies on that
        /// order when it reads SubItems[CurrentIndex].
        /// </summary>
        protected override void Init()
        {
            GroupName = "Videos";

            TotalCount = (sourceDevice.VideoManager == null) ? 0 : sourceDevice.VideoManager.MovieCount;

            int startID = groupID + 1;
            if (sourceDevice.VideoManager != null)
            foreach (IVideoFolder folder in sourceDevice.VideoManager.Folders)
            {
                // Recording folders get no sub-items and add nothing to needSpace.
                if (folder.Category == FolderCategory.Recording)
                {
                    continue;
                }
                foreach (IVideo movie in folder.Items)
                {
                    if (movie == null)
                    {
                        continue;
                    }

                    // The display name is title, a dot and extension, e.g. "Clip" and "mp4" give
                    // "Clip.mp4". IDs continue from groupID + 1 across all folders.
                    TransferItem item = new TransferItem(startID, movie.Title + '.' + movie.Extension, groupID, movie);
                    needSpace += movie.Size;
                    SubItems.Add(item);
                    startID++;
                }
            }

            long destMedianeedDelete = 0;
            //Clean task
            if (rootTask.CleanBeforeTransfer)
            {
                IVideoManager destVideoMgr = destDevice.VideoManager;
                foreach (IVideoFolder folder in destVideoMgr.Folders)
                {
                    foreach (IVideo media in folder.Items)
                    {
                        if (media != null)
                        {
                            destMedianeedDelete += media.Size;
                        }
                    }
                }
            }
            // destMedianeedDelete stays 0 unless a clean is requested, so the subtraction changes
            // nothing otherwise. With 1 GB to send and 300 MB of destination videos, it leaves
            // needSpace at 700 MB.
            needSpace -= destMedianeedDelete;
        }
        #endregion

        #region TaskItem members

        /// <summary>
        /// Loading and the optional clear must finish before folders are matched and videos copied.
        /// False is returned only for a cancel seen after loading.
        /// </summary>
        public override bool Transfer()
        {
            LoadMovieInfo();
            if (rootTask.IsCanceled)
            {
                return false;
            }
            TransferMovie();

            return true;
        }

        /// <summary>
        /// Returns null and marks the current item failed for a zero-byte source or when the
        /// destination folder refuses the new entry. Otherwise it returns the new entry after
        /// TransferMedia has run.
        /// </summary>
        IMedia TransSingleMovie(IMedia sourceMedia, IVideoFolder destFolder)
        {
            if (sourceMedia != null && (sourceMedia.Size == 0))
            {
                Console.WriteLine(string.Format("Video file({0}) size is zero.", sourceMedia.Path));
                curItem.FailToolTip = "INF_Transfer_Error_File";
                curItem.Step = DetialStepStates.Failed;
                return null;
            }

            string oldFileName = Path.GetFileName(sourceMedia.Path);

            bool sourceIsiOS = (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS);
            bool destIsiOS = (destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS);
            string newFileName = oldFileName;

            // For iOS sources the title and extension become the name, e.g. "Clip" and "mov" give
            // "Clip.mov".
            if (sourceIsiOS)
            {
                newFileName = sourceMedia.Title + "." + sourceMedia.Extension;
            }

            // Support is tested on the source path's file name, so its extension decides whether
            // TransferMedia re-encodes and whether the name takes the encoder's FormatExt.
            bool isChangeFormat = !TransferUtils.IsSupportFile(destDevice.VideoManager.SupportFileExtensions, oldFileName);
            if (isChangeFormat)
            {
                newFileName = Path.ChangeExtension(newFileName, destDevice.VideoManager.EncodeParams.FormatExt);
            }

            //Change newFileName invalid filename characters, e.g. have :
            newFileName = TransferUtils.ReplaceFileNameInvliadChars(newFileName, '_');
            //check dest video exist for modify filename.
            newFileName = TransferUtils.CheckDestMovieExistModifyFilename(destFolder, newFileName);
            // Duplicate names are resolved only within the chosen destination folder, before the
            // entry is added.
            IMedia destMedia = destFolder.Items.Add(newFileName, sourceMedia.Category);
            if (destMedia != null)
            {
                TransferMedia(sourceMedia, destMedia, oldFileName, newFileName, destDevice.VideoManager, isChangeFormat);
            }
            else
            {
                curItem.Step = DetialStepStates.Failed;
            }
            return destMedia;
        }


        /// <summary>
        /// Each source folder is mapped to a destination folder before its videos are copied,
        /// because new entries are added to that folder.
        /// </summary>
        void TransferMovie()
        {
            StepState = StepStates.Start;
            IVideoManager sourceVideoMgr = sourceDevice.VideoManager;
            IVideoManager destVideoMgr = destDevice.VideoManager;          
            string destSDPath = destDevice.StorageInfos.Card.RootPath;
            string sourceSDPath = sourceDevice.StorageInfos.Card.RootPath;
            bool sourceIsiOS = (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS);
            foreach (IVideoFolder folder in sourceVideoMgr.Folders)
            {
                IVideoFolder destFolder = null;
                string destFolderName;
                string destFolderPath;
                // For iOS sources the folder title serves as both name and path.
                if (sourceIsiOS)
                {
                    destFolderName = folder.Title;
                    destFolderPath = folder.Title;
                }
                else
                {
                    destFolderName = folder.Title;
                    destFolderPath = folder.Path;
                    // A folder on the source card is moved to the same relative place on the
                    // destination card. For example, card roots "/ext" and "/sd" turn
                    // "/ext/Movies" into PathCombile("/sd", "/Movies").
                    if (destFolderPath != null && !string.IsNullOrEmpty(sourceSDPath) && destFolderPath.StartsWith(sourceSDPath))
                    {
                        destFolderPath = TransferUtils.PathCombile(destSDPath, destFolderPath.Remove(0, sourceSDPath.Length));
                    }
                    else if (destFolderPath != null && destFolderPath.StartsWith("/storage/emulated", StringComparison.CurrentCultureIgnoreCase))
                    {
                        //For adapt to Android4.2 sd card path.
                        //default dest video folder
                        destFolderPath = folder.Title;
                    }
                }

                // Camera videos always go to the destination's camera folder, whatever the source
                // folder's title or path.
                if (folder.Category == FolderCategory.Camera)
                {
                    destFolder = destVideoMgr.Folders.CameraFolder;
                }
                else
                {
                    destFolder = TransferUtils.IsMovieFolderExist(destDevice, destFolderName, destFolderPath);
                }

                if (destFolder == null)
                {
                    FolderCategory destFolderCategory = folder.Category;
                    string destFolderCreatePath = destFolderPath;

                    // Between different platforms the source path is not used, and the folder is
                    // created by name only.
                    if (sourceDevice.DeviceInfo.OSPlatform != destDevice.DeviceInfo.OSPlatform)
                    {
                        destFolderCreatePath = destFolderName;
                    }

                    destFolder = destVideoMgr.Folders.Add(destFolderCreatePath, destFolderCategory);
                }

                if (destFolder != null)
                {
                    // A folder just added with ItemState Added is saved before any video is placed
                    // in it.
                    if (destFolder.ItemState == DataItemState.Added)
                    {
                        curTask = destFolder.Save(null, null);
                        // If a new folder fails to save, its items are marked failed and counted
                        // in progress, then the next source folder is handled.
                        if (curTask != null && (!curTask.WaitDone()))
                        {
                            foreach (IMedia movie in folder.Items)
                            {
                                if (rootTask.IsCanceled)
                                {
                                    return;
                                }
                                if (movie == null)
                                {
                                    continue;
                                }
                                curItem = SubItems[CurrentIndex];
                                curItem.Step = DetialStepStates.Failed;
                                ShowProgressStep(1);
                            }
                            curTask = null;
                            continue;
                        }
                    }
                    curTask = null;

                    // Null items are skipped as in Init. Recording folders are not skipped here, but
                    // Init gave them no sub-items. Folders that have them can shift or overrun
                    // CurrentIndex.
                    foreach (IMedia movie in folder.Items)
                    {
                        if (rootTask.IsCanceled)
                        {
                            return;
                        }
                        if (movie == null)
                        {
                            continue;
                        }
                        curItem = SubItems[CurrentIndex];
                        curItem.Step = DetialStepStates.Start;

                        TransSingleMovie(movie, destFolder);

                        ShowProgressStep(1);
                    }
                }
            }
            StepState = StepStates.Finish;
        }   

        /// <summary>
        /// Both steps are skipped when the destination has no video manager. Load runs before
        /// ClearAll so the clear and the later folder lookups act on the loaded library.
        /// </summary>
        void LoadMovieInfo()
        {
            StepState = StepStates.Loading;
            IVideoManager sourceMovieMgr = sourceDevice.VideoManager;
            IVideoManager destMovieMgr = destDevice.VideoManager;
            PhoneTransferTrace.Log("[PT] TransferMovie: sourceMovieMgr.Load");

            if (destMovieMgr != null && destMovieMgr.SyncState != SyncState.Loaded)
            {
                PhoneTransferTrace.Log("[PT]  destDevice.destMovieMgr.Load");
                curTask = destMovieMgr.Load(null, null);
                curTask.WaitDone();
                curTask = null;
            }

            if (rootTask.CleanBeforeTransfer && destMovieMgr != null)
            {
                curTask = destMovieMgr.ClearAll(null, null);
                curTask.WaitDone();
                curTask = null;
            }

            StepState = StepStates.Loaded;
        }
        #endregion
    }
}
