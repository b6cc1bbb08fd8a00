/*
 * Declares the items of one favorite. Add takes a folder Id and a photo Id, and an item can be
 * found or removed by its own object Id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IFavoriteItems : System.Collections.ICollection
    {
        IFavoriteItem this[int index] { get; }
        IFavoriteItem Add(object folderId, object photoId);
        IFavoriteItem FindById(object id);
        bool Contains(IFavoriteItem value);
        void Clear();
        bool Remove(IFavoriteItem value);
        void RemoveAt(int index);
        bool RemoveById(object id);
    }
}
