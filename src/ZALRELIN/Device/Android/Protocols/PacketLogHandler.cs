/*
 * Log callback taking packet text and its PacketDirection value.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    public delegate void PacketLogHandler(string value, PacketDirection dir);
}
