/*
 * Disposable handler with an Id and cancellation flag that receives response elements, returning a
 * bool.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    using System;
    using System.Xml;

    public interface IPacketResponseHandler : IDisposable
    {
        string Id { get; }

        bool IsCancelled { get; }

        bool OnResponse(object sender, XmlElement Node);
    }
}
