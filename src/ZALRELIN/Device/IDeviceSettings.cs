/*
 * Groups the device's brightness, wallpaper, sound and date-time settings, each exposed as its own
 * setting object.
 */
namespace ZALRELIN.Device
{
    public interface IDeviceSettings
    {
        IBrightnessSetting BrightnessSetting { get; }
        IWallpaperSetting WallpapaperSetting { get; }
        ISoundSetting SoundSetting { get; }
        IDatetimeSetting DatetimeSetting { get; }
    }
}
