/*
 * Sends three get requests for device status: one for storage figures under the storageinfo
 * namespace, and two deviceinfo queries that differ only in their MediaAction.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    public static class OthersOperator
    {
        public static IAsyncTask GetStorageInfo(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new IQQuery("storageinfo"), callback, completed, userState);
        }

        public static IAsyncTask GetStatisticsInfo(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            // MediaAction.length selects the statistics variant of the deviceinfo query.
            return session.SendIQPacket(IQPacketType.get, new DeviceInfoQuery(MediaAction.length), callback, completed, userState);
        }

        public static IAsyncTask RequestDaemonRootPower(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            // MediaAction.root selects the root variant of the same deviceinfo query.
            return session.SendIQPacket(IQPacketType.get, new DeviceInfoQuery(MediaAction.root), callback, completed, userState);
        }
    }
}
