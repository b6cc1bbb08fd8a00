/*
 * Declares a cancellable operation that extends IAsyncResult with progress events and blocking
 * waits, optionally bounded in milliseconds.
 */
using System;
using System.ComponentModel;

namespace ZALRELIN.Device
{
    public interface IAsyncTask : IAsyncResult
    {
        event ProgressChangedEventHandler ProgressChanged;

        void Cancel();
        bool WaitDone();
        bool WaitDone(int msec);
    }
}
