/*
 * Callback signature taking a sender and the message response event arguments.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    public delegate void MsgResponseEventHandler(object sender, MsgResponseEventArgs args);
}
