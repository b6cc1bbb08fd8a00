/*
 * Extends IMoveableDeviceAppItem with an asynchronous full-details load and completion callback.
 */
namespace ZALRELIN.Device.Android
{
    public interface IAndroidDeviceAppItem : IMoveableDeviceAppItem
    {
        IAsyncTask LoadAllInfo(SyncCompletedHandler completed, object userState);
    }
}
