/*
 * Builds IQ packets for managing applications on the device and sends each through
 * Session.SendIQPacket, returning its IIQAsyncResult. Reads (list, details, thumbnail) go as IQ
 * get with an AppInfoQuery, and changes (install, uninstall, app2sd move) go as IQ set. Installing
 * alone uses AppQuery, because it sends a device-side package path and an install location instead
 * of a package name. The methods keep no state and forward the caller's handlers and user state
 * unchanged.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// 应用程序操作接口
    /// </summary>
    public static class AppOperator
    {
        /// <summary>
        /// 获取应用程序列表
        /// </summary>
        /// <returns></returns>
        public static IIQAsyncResult GetAppList(Session session, int pageSize, IQResponseEventHandler callback,
            SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // The one paged request: pageSize goes into the query, pageCompleted is passed only
            // here, and the query's issystem flag is always true.
            return session.SendIQPacket(
                new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.read, pageSize, true)), callback,
                pageCompleted, completed, userState);
        }

        /// <summary>
        /// 获取应用程详细信息
        /// </summary>
        /// <returns></returns>
        public static IIQAsyncResult GetAppInfo(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            // A null or empty packageName gives a query with no installedappinfo child, since
            // AppInfoQuery adds that node only for a non-empty name.
            var iq = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.read, packageName));
            return session.SendIQPacket(iq, callback, completed, userState);
        }

        public static IIQAsyncResult GetAppThumbnail(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            var iq = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.thumbnail, packageName));
            return session.SendIQPacket(iq, callback, completed, userState);
        }

        /// <summary>
        /// devicePackagePath is written as the node's sourcedir, and location is cast to int for
        /// the node's location field.
        /// </summary>
        public static IIQAsyncResult InstallApp(Session session, string devicePackagePath, AppInstallMedia location, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(new IQPacket(IQPacketType.set, new AppQuery(MediaAction.add, devicePackagePath, location)), callback,
                completed, userState);
        }

        public static IIQAsyncResult UnInstallApp(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.remove, packageName)), callback,
                completed, userState);
        }

        public static IIQAsyncResult MovePlaceApp(Session session, string packageName, IQResponseEventHandler callback,
            SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.app2sd, packageName)), callback,
                completed, userState);
        }
    }
}
