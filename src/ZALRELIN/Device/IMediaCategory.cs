namespace ZALRELIN.Device
{
  /// <summary>
  /// A media category keyed by an int id, pairing a title with its MediaCategoryType.
  /// </summary>
  public interface IMediaCategory : IIntIdKeyDataItem
  {
    string Title { get; }

    MediaCategoryType CategoryType { get; }
  }
}
