/*
 * Combines list sync, clear-all, playlists, categories and capability queries into one media
 * library view. Supported extensions can also be queried for a single category, and encode
 * parameters for a source media type and a target category.
 */
using A;

namespace ZALRELIN.Device
{
  public interface IMediaLibManager : IMobileListSync, IMobileClearAll, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability, IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    IPlayableMediaList Medias { get; }

    IMediaCategoryList Categories { get; }

    string[] GetSupportFileExtensions(MediaCategoryType category);

    IEncodeParams GetEncodeParams(MediaType sourceMediaType, MediaCategoryType toCategory);
  }
}
