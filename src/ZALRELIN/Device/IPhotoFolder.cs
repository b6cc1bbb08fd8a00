/*
 * A media folder whose contents are exposed as an IPhotoList.
 */
namespace ZALRELIN.Device
{
  public interface IPhotoFolder : IMediaFolder, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
  {
    IPhotoList Items { get; }
  }
}
