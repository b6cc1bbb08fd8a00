namespace ZALRELIN.Device
{
  /// <summary>
  /// Groups the artist, album and genre listings, each exposed as an IAudioCategoryList.
  /// </summary>
  public interface IMediaCategoryManager
  {
    IAudioCategoryList Artists { get; }

    IAudioCategoryList Albums { get; }

    IAudioCategoryList Genres { get; }
  }
}
