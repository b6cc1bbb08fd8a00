/*
 * Builds and runs the music part of a device-to-device transfer. Init lists every non-null track
 * of the source music manager as a TransferItem and adds their sizes to needSpace. When the
 * destination library is to be cleared first, it subtracts that library's size. Transfer then
 * loads the destination library and clears it if asked. It copies each listed track through
 * TransSingleMusic and TransferMedia, then re-creates the track's playlist memberships on the
 * destination. curTask holds whichever device task is being waited on, and rootTask.IsCanceled is
 * checked between steps so a cancel stops the run.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using A;

namespace MobileTrans
{
	public class TransferAudioListItem : TransferMediaListItem
	{
        public TransferAudioListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask)
            : base(initialID, srcDevice, dstDevice, rootTask)
        {
            listType = MobileTrans.UI.TransferContent.kTransferContent_Music;
        }

        #region RootTransferItem members
        /// <summary>
        /// Runs before Transfer. The SubItems it builds, in source library order, are what
        /// TransferMusic walks, and each item keeps the source IAudio as its TransferObject.
        /// </summary>
        protected override void Init()
        {
            GroupName = "Musics";

            // TotalCount falls back to 0 without a music manager, and the loop below is then
            // skipped.
            TotalCount = (sourceDevice.MusicManager == null) ? 0 : sourceDevice.MusicManager.Musics.Count;

            // Sub-item IDs follow the group's own ID, so a group with ID 10 and three tracks gives
            // items 11, 12 and 13. Skipped null tracks use up no ID.
            int startID = groupID + 1;
            if (sourceDevice.MusicManager != null)
            foreach (IAudio audio in sourceDevice.MusicManager.Musics)
            {
                if (audio == null)
                {
                    continue;
                }                

                // The display name is title, a dot and extension, e.g. title "Song" and extension
                // "mp3" give "Song.mp3". The real destination name is worked out later in
                // TransSingleMusic.
                TransferItem item = new TransferItem(startID, audio.Title + '.' +audio.Extension, groupID, audio);
                needSpace += audio.Size;
                SubItems.Add(item);
                startID++;
            }

            // When the destination library will be cleared, its current size becomes free space
            // and is subtracted. For example, 700 MB to send and 200 MB already there leaves
            // needSpace at 500 MB.
            long destMedianeedDelete = 0;
            //Clean task
            if (rootTask.CleanBeforeTransfer)
            {
                IMusicManager destMusicMgr = this.destDevice.MusicManager;
                foreach (IAudio media in destMusicMgr.Musics)
                {
                    if (media != null)
                    {
                        destMedianeedDelete += media.Size;
                    }
                }
                needSpace -= destMedianeedDelete;
            }
        }

        /// <summary>
        /// Loading must finish before copying, because clearing, playlist matching and
        /// duplicate-name checks all read the destination library. False is returned only for a
        /// cancel seen after loading.
        /// </summary>
        public override bool Transfer()
		{
            LoadMusicInfo();
            if (rootTask.IsCanceled)
            {
                return false;
            }
            TransferMusic();

            return true;
        }

        bool isMusicIniOS(IMedia media)
        {
            if (media == null)
            {
                return false;
            }
            return ((media.MediaType == MediaType.Audio) && (media.Category != MediaCategoryType.AudioBook));
        }

        bool isMovieIniOS(IMedia media)
        {
            if (media == null)
            {
                return false;
            }
            return (media.MediaType == MediaType.Video);
        }

        /// <summary>
        /// StepState stays at Loading if a cancel is seen after the load. ClearAll runs after Load
        /// so it acts on the loaded destination library.
        /// </summary>
        void LoadMusicInfo()
        {
            StepState = StepStates.Loading;
            IMusicManager sourceMusicMgr = sourceDevice.MusicManager;
            IMusicManager destMusicMgr = this.destDevice.MusicManager;

            PhoneTransferTrace.Log("[PT] TransferCalllog: sourceMusicMgr.Load");
            if (destMusicMgr.SyncState != SyncState.Loaded)
            {
                PhoneTransferTrace.Log("[PT]  destDevice.PhotoManager.Load");
                curTask = destMusicMgr.Load(null, null);
                curTask.WaitDone();
                curTask = null;
            }

            if (rootTask.IsCanceled)
            {
                return;
            }

            if (rootTask.CleanBeforeTransfer)
            {
                curTask = destMusicMgr.ClearAll(null, null);
                curTask.WaitDone();
                curTask = null;
            }

            StepState = StepStates.Loaded;
        }

        /// <summary>
        /// Every sub-item advances progress by one whether its copy succeeded, failed or returned
        /// null, so progress follows the count Init built.
        /// </summary>
        void TransferMusic()
        {
            StepState = StepStates.Start;
            foreach (TransferItem item in SubItems)
            {
                if (rootTask.IsCanceled)
                {
                    return;
                }
                curItem = item;
                item.Step = DetialStepStates.Start;
                // The cast relies on Init having stored IAudio objects. A null newMedia from a
                // failed copy makes TransMusicPlayList return without doing anything.
                IPlayableMedia oldMedia = (IPlayableMedia)item.TransferObject;
                IPlayableMedia newMedia = TransSingleMusic(oldMedia);

                TransMusicPlayList(oldMedia, newMedia);

                ShowProgressStep(1);
            }

            StepState = StepStates.Finish;
        }

        /// <summary>
        /// Each source playlist that contains the source track is matched to a destination playlist
        /// with the same title, ignoring case. If none exists, one is created and saved, and then
        /// the new track's ID is appended. Both playlist collections are loaded on first use and
        /// reused for later tracks.
        /// </summary>
        void TransMusicPlayList(IMedia srcMedia, IMedia dstMedia)
        {
            IMusicManager destMusicmgr = destDevice.MusicManager;
            if (srcMedia == null || dstMedia == null)
            {
                return;
            }

            IPlaylists dstplaylists = null;
            if (destMusicmgr != null)
            {
                dstplaylists = destMusicmgr.Playlists;
                if (destMusicmgr.Playlists.SyncState != SyncState.Loaded)
                {
                    curTask = destMusicmgr.Playlists.Load(null, null);
                    curTask.WaitDone();
                    curTask = null;
                }
            }

            if (dstplaylists == null)
            {
                return;
            }

            IPlaylists srclists = null;
            if (sourceDevice.MusicManager.Playlists != null)
            {
                srclists = sourceDevice.MusicManager.Playlists;
                if (sourceDevice.MusicManager.Playlists.SyncState != SyncState.Loaded)
                {
                    curTask = sourceDevice.MusicManager.Playlists.Load(null, null);
                    curTask.WaitDone();
                    curTask = null;
                }
            }

            if (srclists == null)
            {
                return;
            }

            foreach (IPlaylist pl in srclists)
            {
                IPlaylist destPL = null;
                // ss stays empty unless the track is found in this playlist, so playlists without
                // it create nothing on the destination.
                string ss = string.Empty;
                foreach (IPlaylistItem plitem in pl.Items)
                {
                    if (srcMedia.Id.Equals(plitem.MediaId))
                    {
                        ss = pl.Title;
                        foreach (IPlaylist itm in dstplaylists)
                        {
                            if (string.Compare(pl.Title, itm.Title, true) == 0)
                            {
                                destPL = itm;
                                ss = pl.Title;
                                break;
                            }
                        }
                        break;
                    }
                }
                if (destPL == null && (!string.IsNullOrEmpty(ss)))
                {
                    destPL = dstplaylists.Add(ss);
                    curTask = destPL.Save(null, null);
                    if (curTask != null)
                    {
                        curTask.WaitDone();
                    }
                    curTask = null;
                }
                if (destPL != null)
                {
                    destPL.Items.Add(dstMedia.Id);
                }
            }
            // The whole destination collection is saved once after the loop so that every appended
            // item ID is stored.
            curTask = dstplaylists.Save(null, null);
            curTask.WaitDone();
            curTask = null;
        }

        /// <summary>
        /// Each destination track's file name is compared with the candidate, ignoring case. On a
        /// match the candidate becomes the AutoIncreaceFileName result, and later entries are
        /// compared against that renamed value. A null list returns the name unchanged.
        /// </summary>
        string CheckDestMusicExistModifyFilename(IAudioList destlist, string fileName)
        {
            string ans = fileName;
            if (destlist != null)
            {
                foreach (IMedia media in destlist)
                {
                    if (string.Compare(Path.GetFileName(media.Path), ans, true) == 0)
                    {
                        ans = TransferUtils.AutoIncreaceFileName(ans);
                    }
                }
            }

            return ans;
        }

        /// <summary>
        /// Works out the destination file name and adds an empty entry to the destination library.
        /// Both are handed to TransferMedia, which copies the file and re-encodes when the
        /// destination does not accept the source format.
        /// </summary>
        IPlayableMedia TransSingleMusic(IPlayableMedia sourceMedia)
        {                        
            IMusicManager sourceMusicManager = sourceDevice.MusicManager;
            IMusicManager destMusicManager = destDevice.MusicManager;

            bool sourceIsiOS = (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS);
            bool destIsiOS = (destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS);

            string oldFileName = Path.GetFileName(sourceMedia.Path);
            string newFileName = oldFileName;

            string sourceExt = Path.GetExtension(sourceMedia.Path);

            string newTitleFileName = oldFileName;

            // For iOS sources the media title plus the path's extension becomes the name, e.g.
            // title "Song" on a .m4a file gives "Song.m4a".
            if (sourceIsiOS)
            {
                newFileName = sourceMedia.Title + sourceExt;
                newTitleFileName = newFileName; 
            }

            // Zero-byte sources are marked failed with a tooltip key and get no destination entry.
            if (sourceMedia != null && (sourceMedia.Size == 0))
            {
                Console.WriteLine(string.Format("Audio file({0}) size is zero.", sourceMedia.Path));
                curItem.FailToolTip = "INF_Transfer_Error_File";
                curItem.Step = DetialStepStates.Failed;
                return null;
            }

            // Support is tested on the source path's file name, not on the title-based name, so
            // the source file's own extension decides whether to re-encode.
            bool isChangeFormat = !TransferUtils.IsSupportFile(destMusicManager.SupportFileExtensions, oldFileName);
            if (isChangeFormat)
            {
                // Path.ChangeExtension swaps in the destination encoder's format, so "Song.m4a"
                // becomes "Song.mp3" when FormatExt is mp3.
                newTitleFileName = newFileName = Path.ChangeExtension(newFileName, destMusicManager.EncodeParams.FormatExt);
                if (sourceIsiOS)
                {
                    newTitleFileName = (sourceMedia as IMedia).Title + System.IO.Path.GetExtension(newFileName);
                }
            }

            // This overwrites newFileName from newTitleFileName, which carries the changed extension.
            newFileName = TransferUtils.ReplaceFileNameInvliadChars(newTitleFileName, '_');

            //check dest music exist for modify filename.
            newFileName = CheckDestMusicExistModifyFilename(destMusicManager.Musics, newFileName);
            // If Add returns null, TransferMedia is skipped and null is returned to the caller.
            IPlayableMedia destMedia = destMusicManager.Musics.Add(newFileName, sourceMedia.Category);
            if (destMedia != null)
            {
                TransferMedia(sourceMedia, destMedia, oldFileName, newFileName, destMusicManager, isChangeFormat);
            }
            return destMedia;
        }
		#endregion
	}
}
