/*
 * Collection of playlist entries. Add takes a media id and returns the new entry; entries can be
 * found by id and removed by id, by value or by index.
 */
using System.Collections;

namespace ZALRELIN.Device
{
  public interface IPlaylistItems : ICollection, IEnumerable
  {
    IPlaylistItem this[int index] { get; }

    IPlaylistItem Add(object mediaId);

    IPlaylistItem FindById(object id);

    bool Contains(IPlaylistItem value);

    void Clear();

    bool Remove(IPlaylistItem value);

    void RemoveAt(int index);

    bool RemoveById(object id);
  }
}
