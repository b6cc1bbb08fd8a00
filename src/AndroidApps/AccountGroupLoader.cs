/*
 * Requests the device's account list and its contact-group list, each as one IQ get carrying a
 * named IQQuery, and passes the caller's response callback, completion handler and user state
 * straight to SendIQPacket, returning its task. The query names "account" and "contactgroup" match
 * the element names that ContactAccountResponse and ContactGroupResponse read.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
    using ZALRELIN.Device.Android.Protocols;

    internal static class AccountGroupLoader
    {

        /// <summary>
        /// 获取账号
        /// </summary>
        /// <param name="session"></param>
        /// <param name="callback"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public static  ZALRELIN.Device.IAsyncTask LoadAccounts(Session session, IQResponseEventHandler callback,
            ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new IQQuery("account"), callback, completed, userState);
        }

        /// <summary>
        /// 获取联系人群组
        /// </summary>
        /// <param name="session"></param>
        /// <param name="callback"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public static  ZALRELIN.Device.IAsyncTask LoadGroups(Session session, IQResponseEventHandler  callback,
             ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // Same call shape as LoadAccounts, differing only in the "contactgroup" query name, so
            // the same handler signatures fit both.
            return session.SendIQPacket(IQPacketType.get,new IQQuery("contactgroup"), callback, completed, userState);

        }
    }
}
