/*
 * Declares the syncable collection of favorites. Each favorite is created from a default folder Id
 * and a name, and found by object Id.
 */
namespace ZALRELIN.Device
{
    public interface IFavorites : System.Collections.ICollection, IMobileListSync
    {
        IFavorite this[int index] { get; }
        IFavorite Add(object defaultFolderId, string name);
        IFavorite Find(object id);
        bool Contains(IFavorite value);
        void Clear();
        bool Remove(IFavorite value);
        void RemoveAt(int index);
    }
}
