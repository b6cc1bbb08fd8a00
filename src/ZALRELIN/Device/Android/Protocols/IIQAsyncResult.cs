/*
 * Asynchronous task whose result exposes the IQ response event arguments.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    using System;

    public interface IIQAsyncResult : IAsyncTask, IAsyncResult
    {
        IQResponseEventArgs Response { get; }
    }
}
