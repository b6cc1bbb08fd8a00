/*
 * Photo manager that exposes the folders and a photo count. MarkNeedClearAll sets a flag beside
 * the inherited ClearAll contract.
 */
namespace ZALRELIN.Device
{
  public interface IPhotoManager : IMobileListSync, IFavoriteManager, IMobileClearAll, IMediaCapacitability, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    IPhotoFolderList Folders { get; }

    int PhotoCount { get; }

    void MarkNeedClearAll(bool needClear);
  }
}
