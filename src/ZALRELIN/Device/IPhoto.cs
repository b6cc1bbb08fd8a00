/*
 * A media item that also reports its PhotoOrientation.
 */
namespace ZALRELIN.Device
{
  public interface IPhoto : ZALRELIN.Device.IMedia, IDataItem, IObjectIdKeyDataItem, IMobileItemSync
  {
    PhotoOrientation Orientation { get; }
  }
}
