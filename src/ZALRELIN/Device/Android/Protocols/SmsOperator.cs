/*
 * Static helpers that send IQ get requests over a Session. Each one builds a query and passes the
 * callback, completion handler and userState to SendIQPacket, then returns its IAsyncTask.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    public static class SmsOperator
    {
        public static IAsyncTask LoadThreads(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new IQQuery("thread"), callback, completed, userState);
        }

        public static IAsyncTask LoadSms(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(IQPacketType.get, new IQQuery("sms"), callback, completed, userState);
        }

        public static IAsyncTask LoadSms(Session session, int threadId, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            // This overload sends an SmsQuery whose thread id attribute limits the request to one
            // thread, while the other overload sends a bare sms query.
            return session.SendIQPacket(IQPacketType.get, new SmsQuery(threadId), callback, completed, userState);
        }
    }
}
