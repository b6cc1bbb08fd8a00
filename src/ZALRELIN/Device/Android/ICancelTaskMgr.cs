/*
 * Holds a settable working task and a read-only cancellation flag.
 */
namespace ZALRELIN.Device.Android
{
    public interface ICancelTaskMgr
    {
        IAsyncTask WorkingTask { get; set; }

        bool IsCancelled { get; }
    }
}
