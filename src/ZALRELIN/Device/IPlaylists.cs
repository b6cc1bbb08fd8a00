/*
 * Collection of playlists that also syncs as a list, so saving can report through both an overall
 * handler and a per-item handler. Add takes a name, and Find uses an object id.
 */
using System.Collections;

namespace ZALRELIN.Device
{
  public interface IPlaylists : ICollection, IMobileListSync, IEnumerable, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    IPlaylist this[int index] { get; }

    IPlaylist Add(string name);

    IPlaylist Find(object id);

    bool Contains(IPlaylist value);

    void Clear();

    bool Remove(IPlaylist value);

    void RemoveAt(int index);
  }
}
