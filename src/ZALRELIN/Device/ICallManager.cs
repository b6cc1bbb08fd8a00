/*
 * Exposes the call log, an incoming-call event, the supported Capacitabilities and a hang-up
 * operation that returns an IAsyncTask.
 */
namespace ZALRELIN.Device
{
    public interface ICallManager : IMobileClearAll
    {
        ICallItemList CallLog { get; }
        event CallInEventHandler CallInNotification;
        CallCapacitabilities Capacitabilities { get; }
        IAsyncTask Hangup(SyncCompletedHandler completed);
    }
}
