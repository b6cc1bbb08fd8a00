/*
 * Transfer states valued 0 to 5: None, Waiting, Transing, Finished, Failed, Cancelled.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    public enum TransferState
    {
        Cancelled = 5,
        Failed = 4,
        Finished = 3,
        None = 0,
        Transing = 2,
        Waiting = 1
    }
}
