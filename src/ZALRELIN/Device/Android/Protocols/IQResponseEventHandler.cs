/*
 * Callback signature taking a sender and the IQ response event arguments.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    public delegate void IQResponseEventHandler(object sender, IQResponseEventArgs args);
}
