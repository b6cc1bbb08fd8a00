namespace ZALRELIN.Device
{
  /// <summary>
  /// A single wallpaper string that loads and saves through the sync contracts.
  /// </summary>
  public interface IWallpaperSetting : IMobileSync, IMobileReadSync, IMobileWriteSync
  {
    string Wallpaper { get; set; }
  }
}
