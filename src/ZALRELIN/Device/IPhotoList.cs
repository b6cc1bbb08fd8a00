/*
 * Collection of photos in which Add takes a destination file name and Find looks an item up by its
 * object id.
 */
using System.Collections;

namespace ZALRELIN.Device
{
  public interface IPhotoList : ICollection, IEnumerable
  {
    IPhoto this[int index] { get; }

    IPhoto Add(string destFileName);

    IPhoto Find(object id);

    void Clear();

    bool Remove(IPhoto value);

    void RemoveAt(int index);
  }
}
