/*
 * A playlist with an editable title, a PlaylistKind, its entry list and MediaFlags attributes.
 */
using A;

namespace ZALRELIN.Device
{
  public interface IPlaylist : IObjectIdKeyDataItem, IDataItem, IMobileItemSync
  {
    string Title { get; set; }

    PlaylistKind Kind { get; }

    IPlaylistItems Items { get; }

    MediaFlags Attributes { get; }
  }
}
