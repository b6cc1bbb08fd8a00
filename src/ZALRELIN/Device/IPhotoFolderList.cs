/*
 * Collection of photo folders with a dedicated CameraFolder entry and lookup by path. Add takes a
 * path and a FolderCategory and returns the folder; items can be removed by value or index, or all
 * cleared at once.
 */
using A;
using System.Collections;

namespace ZALRELIN.Device
{
  public interface IPhotoFolderList : ICollection, IEnumerable
  {
    IPhotoFolder CameraFolder { get; }

    IPhotoFolder this[int index] { get; }

    IPhotoFolder Add(string path, FolderCategory category);

    IPhotoFolder Find(string path);

    void Clear();

    bool Remove(IPhotoFolder value);

    void RemoveAt(int index);
  }
}
