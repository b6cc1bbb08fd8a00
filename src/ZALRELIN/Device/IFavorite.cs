/*
 * Declares a favorites album keyed by an object Id. It has a default folder, editable title, item
 * collection and attribute flags, and makes its thumbnail through a task.
 */
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
    public interface IFavorite : IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        object DefaultFolderId { get; }
        string Title { get; set; }
        IFavoriteItems Items { get; }
        FavoriteAttributes Attributes { get; }
        IAsyncTask GetThumbnail(Stream destStream, Size resolution, SyncCompletedHandler completed );
    }
}
