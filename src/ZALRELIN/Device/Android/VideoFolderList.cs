/*
 * Provides the folder list and the per-folder video list for the video manager. The folder list
 * finds folders by path without regard to case. It also supplies a camera recording folder,
 * creating one under the card's DCIM/Camera path when none exists. The video list bumps the folder
 * list's version on every committed change, and it creates new videos with id 0 that wait to be
 * uploaded. The explicit interface members only forward to the base list so callers can work with
 * interface types.
 */
#region

using System;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

#endregion

namespace ZALRELIN.Device.Android
{
    public class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        private readonly VideoManager manager;

        internal VideoFolderList(VideoManager manager)
        {
            this.manager = manager;
        }

        #region IVideoFolderList Members

        IVideoFolder IVideoFolderList.CameraFolder
        {
            get { return CameraFolder; }
        }

        /// <summary>
        /// Returns the first folder in the Recording category; if there is none, a new one is
        /// created on each call, inserted and committed.
        /// </summary>
        public VideoFolder CameraFolder
        {
            // search from existed folder
            get
            {
                foreach (VideoFolder f in this)
                {
                    if (f.Category == FolderCategory.Recording)
                    {
                        return f;
                    }
                }

                // The path is built from the storage card's root plus "DCIM/Camera".
                VideoFolder c = new VideoFolder(manager, ConvertHelper.CombinePath(manager.Device.StorageInfos.Card.RootPath, "DCIM/Camera"), FolderCategory.Recording, FolderAttributes.CanRemove | FolderAttributes.CanRename | FolderAttributes.CanModify);
                // The folder is inserted with ListAdd rather than Add and then has AcceptChanges
                // called on it, unlike folders made through Add below.
                ListAdd(c);
                c.AcceptChanges();

                return c;
            }
        }

        public IVideoFolder Add(String path, FolderCategory category)
        {
            // Folders added here leave out some FolderAttributes.CanRemove | FolderAttributes.CanRename | FolderAttributes.CanModify flags that the camera folder
            // receives.
            VideoFolder folder = new VideoFolder(manager, path, category, FolderAttributes.None | FolderAttributes.CanModify | FolderAttributes.CanRemove | FolderAttributes.CanRename);
            // Goes through the base list's Add, so the folder is tracked like any other user-added
            // item.
            Add(folder);
            return folder;
        }

        /// <summary>
        /// Compares paths without regard to case and returns the first match, or null when none
        /// matches.
        /// </summary>
        public VideoFolder Find(String path)
        {
            foreach (VideoFolder f in this)
            {
                if (String.Compare(f.Path, path, true) == 0)
                {
                    return f;
                }
            }
            return null;
        }

        IVideoFolder IVideoFolderList.Find(String path)
        {
            return Find(path);
        }

        IVideoFolder IVideoFolderList.this[int index]
        {
            get { return this[index]; }
        }

        void IVideoFolderList.Clear()
        {
            Clear();
        }

        bool IVideoFolderList.Remove(IVideoFolder item)
        {
            return Remove(item);
        }

        void IVideoFolderList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        #endregion
    }

    public class VideoList : DataItemList<Video, IVideo>, IVideoList
    {
        private readonly VideoFolder folder;

        public VideoList(VideoFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Each commit of a video in this folder increments the manager's folder-list version; the
        /// returned value is not used.
        /// </summary>
        protected override void OnItemCommited(DataItemCommitedEventArgs e)
        {
            base.OnItemCommited(e);

            // Update folder list version
            int dummy = folder.Manager.FolderList.IncVersion();
        }

        #region IVideoList Members

        public IVideo Add(String fileName)
        {
            // Defaults the category to Movie.
            return Add(fileName, MediaCategoryType.Movie);
        }

        public IVideo Add(string fileName, MediaCategoryType category)
        {
            // The new video's path is the folder path joined with the given file name.
            String path = ConvertHelper.CombinePath(folder.Path, fileName);
            // The id is 0 so the item counts as uploading, the title is the file name without its
            // extension, and both timestamps are the local creation time.
            Video item = new Video(folder, 0, System.IO.Path.GetFileNameWithoutExtension(fileName), path, DateTime.Now, DateTime.Now);
            Add(item);
            return item;
        }

        IVideo IVideoList.this[int index]
        {
            get { return this[index]; }
        }

        void IVideoList.Clear()
        {
            Clear();
        }

        bool IVideoList.Remove(IVideo item)
        {
            return Remove(item);
        }

        void IVideoList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        #endregion
    }
}
