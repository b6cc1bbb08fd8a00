namespace ZALRELIN.Device
{
  /// <summary>
  /// Adds a list-level Save that takes separate handlers for overall completion and for each item's
  /// completion.
  /// </summary>
  public interface IMobileListSync : IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState);
  }
}
