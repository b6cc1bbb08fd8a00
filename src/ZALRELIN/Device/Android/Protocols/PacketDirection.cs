/*
 * Kind of a logged packet: Error 0, Info 1, Send 2, Recv 3.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    public enum PacketDirection
    {
        Error = 0,
        Info = 1,
        Recv = 3,
        Send = 2
    }
}
