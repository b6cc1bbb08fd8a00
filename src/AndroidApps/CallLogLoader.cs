/*
 * Requests the device's call log with a single IQ get carrying an IQQuery named "calllog", handing
 * the caller's handlers and state to the session.
 */
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
    internal static class CallLogLoader
    {
        /// <summary>
        /// 获取通话记录
        /// </summary>
        /// <param name="session"></param>
        /// <param name="callback"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public static IIQAsyncResult LoadCallLogs(Session session,  IQResponseEventHandler callback,
             ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // Wrapping the query in an IQPacket uses the SendIQPacket overload that returns
            // IIQAsyncResult rather than the IAsyncTask the account loader gets back.
            return session.SendIQPacket(new IQPacket(IQPacketType.get,new IQQuery("calllog")), callback, completed,
                                        userState);
        }
    }
}
