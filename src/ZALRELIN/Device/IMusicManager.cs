namespace ZALRELIN.Device
{
  /// <summary>
  /// Music manager with the same base contracts as IMediaLibManager, exposing its tracks as an
  /// IAudioList.
  /// </summary>
  public interface IMusicManager : IMobileListSync, IMobileClearAll, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    IAudioList Musics { get; }
  }
}
