namespace ZALRELIN.Device
{
  /// <summary>
  /// Declares one ClearAll call that returns an IAsyncTask and takes a completion callback and a
  /// userState.
  /// </summary>
  public interface IMobileClearAll
  {
    IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
  }
}
