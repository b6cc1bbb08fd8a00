/*
 * Gives access to the playlist collection.
 */
namespace ZALRELIN.Device
{
  public interface IPlaylistManager
  {
    IPlaylists Playlists { get; }
  }
}
