/*
 * Keeps MusicCategory objects in a private List and exposes them through IAudioCategoryList and
 * the non-generic ICollection, passing each operation on to that list.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Android
{
    public class MusicCategoryList : IAudioCategoryList, System.Collections.ICollection, System.Collections.IEnumerable
    {
        #region Fields

        List<MusicCategory> list;

        #endregion

        #region Ctors

        public MusicCategoryList()
        {
            list = new List<MusicCategory>();
        }

        #endregion

        #region Properties

        public IAudioCategory this[int index]
        {
            get { return list[index]; }
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// IsSynchronized and SyncRoot come from the inner list, so callers that lock SyncRoot lock
        /// that list.
        /// </summary>
        public bool IsSynchronized
        {
            get { return ((System.Collections.ICollection)list).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((System.Collections.ICollection)list).SyncRoot; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the count before appending, which is the new item's index: adding to a list of
        /// three items returns 3.
        /// </summary>
        public int Add(MusicCategory value)
        {
            int index = list.Count;
            list.Add(value);

            return index;
        }

        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// The argument is cast to MusicCategory, so any other IAudioCategory implementation throws
        /// InvalidCastException here and in Remove.
        /// </summary>
        public bool Contains(IAudioCategory value)
        {
            return list.Contains((MusicCategory)value);
        }

        public void Remove(IAudioCategory value)
        {
            // The result is discarded, so removing an item that is not present does nothing.
            bool result = list.Remove((MusicCategory)value);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)list).CopyTo(array, index);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }
}
