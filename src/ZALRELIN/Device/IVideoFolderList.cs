using A;
using System.Collections;

namespace ZALRELIN.Device
{
  /// <summary>
  /// Collection of video folders shaped like IPhotoFolderList, with a CameraFolder entry, lookup by
  /// path, and add, remove and clear operations.
  /// </summary>
  public interface IVideoFolderList : ICollection, IEnumerable
  {
    IVideoFolder CameraFolder { get; }

    IVideoFolder this[int index] { get; }

    IVideoFolder Add(string path, FolderCategory category);

    IVideoFolder Find(string path);

    void Clear();

    bool Remove(IVideoFolder value);

    void RemoveAt(int index);
  }
}
