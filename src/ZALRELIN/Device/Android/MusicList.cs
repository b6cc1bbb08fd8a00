/*
 * Holds the Music items for the music manager. Add creates local items with id 0 that are placed
 * under the device's music folder when no directory is given, and Find searches the items one by
 * one by id or by path. The explicit IAudioList members pass each call on to the base
 * DataItemList.
 */
using System;
using System.IO;
using System.Collections.Generic;

using AndroidApps;
using ZALRELIN.Device.Android.Protocols.Packets;


namespace ZALRELIN.Device.Android
{
    public class MusicList : DataItemList<Music, IAudio>, IAudioList, System.Collections.ICollection, System.Collections.IEnumerable
    {
        #region Fields

        private AndroidMusicManager manager;

        #endregion

        #region Ctors

        internal MusicList(AndroidMusicManager manager)
            : base()
        {
            this.manager = manager;
        }

        #endregion

        #region Public Methods

        public IAudio Add(string fileName)
        {
            return Add(fileName, MediaCategoryType.Music);
        }

        /// <summary>
        /// A bare name such as song.mp3 is joined to StorageInfos.MusicPath, while a name that
        /// already contains a folder is used as given. The title is that name without its
        /// extension.
        /// </summary>
        public IAudio Add(string destFileName, MediaCategoryType category)
        {
            string path = destFileName;
            string rootDir = manager.Device.StorageInfos.MusicPath;
            if (String.IsNullOrEmpty(Path.GetDirectoryName(destFileName)))
            {
                // No path in source path, combine dest path
                path = ConvertHelper.CombinePath(rootDir, destFileName);
            }
            string fileName = Path.GetFileNameWithoutExtension(destFileName);

            // Id 0 makes GetSaveTask treat the item as unknown to the device until a completed
            // upload loads the scanned id.
            Music music = new Music(manager, 0, fileName, path, DateTime.Now, DateTime.Now);
            base.Add(music);
            return music;
        }

        /// <summary>
        /// Compares with Equals on the boxed int id, so only an int argument can match; a long or a
        /// string never does.
        /// </summary>
        public IAudio Find(object id)
        {
            foreach (Music item in this)
            {
                if (item.Id.Equals(id))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Compares paths ignoring case and returns the first match, or null when none matches.
        /// </summary>
        public IAudio Find(string path)
        {
            foreach (Music item in this)
            {
                if (String.Compare(item.Path, path, true) == 0)
                    return item;
            }
            return null;
        }

        #endregion

        #region IAudioList Members

        IAudio IAudioList.this[int index]
        {
            get { return base[index]; }
        }

        bool IAudioList.Contains(IAudio item)
        {
            return base.Contains(item);
        }

        void IAudioList.Clear()
        {
            base.Clear();
        }

        bool IAudioList.Remove(IAudio item)
        {
            return base.Remove(item);
        }

        void IAudioList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

#endregion
    }
}
