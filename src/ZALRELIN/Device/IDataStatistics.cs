/*
 * Declares per-category statistics for a device, one IStatItem each for contacts, Sms, apps,
 * photos, musics, medias, playlists, movies, call log and events.
 */
namespace ZALRELIN.Device
{
    public interface IDataStatistics : IMobileReadSync
    {
        IStatItem Contacts { get; }
        IStatItem Sms { get; }
        IStatItem AppInfo { get; }
        IStatItem Photos { get; }
        IStatItem Musics { get; }
        IStatItem Medias { get; }
        IStatItem Playlists { get; }
        IStatItem Movies { get; }
        IStatItem Calllog { get; }
        IStatItem Events { get; }
    }
}
