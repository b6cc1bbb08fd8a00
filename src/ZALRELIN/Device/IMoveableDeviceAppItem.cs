namespace ZALRELIN.Device
{
  /// <summary>
  /// Moves an app to another AppInstallMedia asynchronously, taking a completion handler and a
  /// userState.
  /// </summary>
  public interface IMoveableDeviceAppItem
  {
    IAsyncTask MovePlace(AppInstallMedia destMedia, SyncCompletedHandler completed, object userState);
  }
}
