namespace ZALRELIN.Device
{
  /// <summary>
  /// Joins the read and write sync contracts and states which MobileSyncMethods flags are
  /// supported.
  /// </summary>
  public interface IMobileSync : IMobileReadSync, IMobileWriteSync
  {
    MobileSyncMethods SupportSyncMethods { get; }
  }
}
