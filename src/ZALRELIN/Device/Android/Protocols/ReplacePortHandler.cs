/*
 * Callback that delivers a new port number along with its sender.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    public delegate void ReplacePortHandler(object sender, int newPort);
}
