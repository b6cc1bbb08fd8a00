namespace ZALRELIN.Device
{
  /// <summary>
  /// A media folder whose contents are exposed as an IVideoList.
  /// </summary>
  public interface IVideoFolder : IMediaFolder, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
  {
    IVideoList Items { get; }
  }
}
