namespace ZALRELIN.Device
{
  /// <summary>
  /// Video manager that exposes folders and a movie count on top of the list sync, clear-all and
  /// capability contracts.
  /// </summary>
  public interface IVideoManager : IMobileListSync, IMobileClearAll, IMediaCapacitability, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    IVideoFolderList Folders { get; }

    int MovieCount { get; }
  }
}
