namespace ZALRELIN.Device
{
  /// <summary>
  /// Saves one item asynchronously and reports through a per-item SyncItemCompletedHandler, taking
  /// a userState as well.
  /// </summary>
  public interface IMobileItemSync
  {
    IAsyncTask Save(SyncItemCompletedHandler callback, object userState);
  }
}
