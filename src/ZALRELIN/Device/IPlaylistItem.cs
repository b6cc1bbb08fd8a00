/*
 * A playlist entry that links to media through MediaId and has an editable order and media
 * reference.
 */
namespace ZALRELIN.Device
{
    public interface IPlaylistItem : IObjectIdKeyDataItem, IDataItem
  {
    object MediaId { get; }

    int Order { get; set; }

    IPlayableMedia Media { get; set; }
  }
}
