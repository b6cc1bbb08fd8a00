/*
 * Callback taking a sender and a received packet as XML; AndroidStorageSync registers one.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    using System.Xml;

    public delegate void ReceivePacketHandler(object sender, XmlElement packet);
}
