/*
 * Exposes the device's collection of favorites.
 */
namespace ZALRELIN.Device
{
    public interface IFavoriteManager
    {
        IFavorites Favorites { get; }
    }
}
