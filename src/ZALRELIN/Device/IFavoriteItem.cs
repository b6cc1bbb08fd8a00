/*
 * Links one media item in a folder to a favorite, with a settable Order and both ids exposed.
 */
namespace ZALRELIN.Device
{
    public interface IFavoriteItem : IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        object FolderId { get; }
        object MediaId { get; }
        int Order { get; set; }
        IMedia Media { get; set; }
        IMediaFolder Folder { get; set; }
    }
}
