/*
 * Declares a collection of audio items, each created from a destination file name and optionally
 * placed in a media category.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IAudioList : System.Collections.ICollection
    {
        IAudio this[int index] { get; }
        IAudio Add(string destFileName);
        IAudio Add(string destFileName, MediaCategoryType category);
        /// <summary>
        /// An item can be found either by its path, given as a string, or by its object Id.
        /// </summary>
        IAudio Find(string path);
        IAudio Find(object id);
        bool Contains(IAudio value);
        void Clear();
        bool Remove(IAudio value);
        void RemoveAt(int index);
    }
}
