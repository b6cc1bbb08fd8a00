/*
 * Declares a collection of audio categories. Unlike the sibling lists, its Remove returns nothing,
 * so the caller cannot tell whether an item was present.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IAudioCategoryList : System.Collections.ICollection
    {
        IAudioCategory this[int index] { get; }
        bool Contains(IAudioCategory value);
        void Clear();
        void Remove(IAudioCategory value);
        void RemoveAt(int index);
    }
}
