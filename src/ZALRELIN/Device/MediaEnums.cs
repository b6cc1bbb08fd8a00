using System;

namespace ZALRELIN.Device
{
    public enum FolderCategory
    {
        None,
        Undefined,
        Camera,
        Recording,
        Video,
        External,
        Platform
    }

    /// <summary>
    /// The flags of a media item, a playlist or an app (called MediaAttributes by IMedia and IPlaylist).
    /// </summary>
    [Flags]
    public enum MediaFlags
    {
        None = 0,
        New = 1,
        ReadOnly = 2,
        UserInstall = 4,
        MovingMedia = 8,
        InstallingOrUninstalling = 16,
        ReplaceFileOfItem = 32,
        Synchronizing = 64,
        ExistDatabaseRecordInDevice = 128
    }

    public enum StorageMedium
    {
        Mobile,
        Card,
        SDCard,
        Internal
    }
}
