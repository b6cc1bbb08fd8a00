/*
 * Callback signature taking a sender and TransferStateChangedEventArgs.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    public delegate void TransferStateChangedEventHandler(object sender, TransferStateChangedEventArgs e);
}
