/*
 * Declares the device's screen brightness and screen timeout, with both read sync and write sync
 * inherited.
 */
namespace ZALRELIN.Device
{
    public interface IBrightnessSetting : IMobileReadSync, IMobileWriteSync
    {
        int Brightness { get; set; }
        int ScreenTimeout { get; set; }
    }
}
