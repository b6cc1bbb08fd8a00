/*
 * Asynchronous task whose result exposes the message response event arguments.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    using System;

    public interface IMsgAsyncResult : IAsyncTask, IAsyncResult
    {
        MsgResponseEventArgs Response { get; }
    }
}
