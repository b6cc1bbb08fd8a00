namespace ZALRELIN.Device
{
  /// <summary>
  /// Exposes the sync state, a sync version and the supported directions, plus an asynchronous
  /// Load.
  /// </summary>
  public interface IMobileReadSync
  {
    SyncState SyncState { get; }

    int SyncVersion { get; }

    MobileSyncSupports SyncSupports { get; }

    IAsyncTask Load(SyncCompletedHandler callback, object userState);
  }
}
