namespace ZALRELIN.Device
{
  /// <summary>
  /// Saves asynchronously, taking a completion callback and a userState and returning an
  /// IAsyncTask.
  /// </summary>
  public interface IMobileWriteSync
  {
    IAsyncTask Save(SyncCompletedHandler callback, object userState);
  }
}
