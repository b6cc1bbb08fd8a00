/*
 * Connects an Android device session to the call-manager interface: incoming call-log messages
 * become CallInNotification events, and call-log clearing and hang-up are sent to the device as IQ
 * set packets. The constructor creates the call list and registers the message handler on the
 * session's dispatcher, so events can arrive as soon as the object exists. ClearAll empties the
 * local list only after the device answers with a response state.
 */
using System;
using System.Xml;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
    class AndroidCallManager : ICallManager, IMobileClearAll
    {
        AndroidDevice _device;
        /// <summary>
        /// These flags are all that Capacitabilities ever reports.
        /// </summary>
        const CallCapacitabilities SupportedCapacitabilities = 
            CallCapacitabilities.ClearCallLog |
            CallCapacitabilities.Call;

        CallLogList _callItems;

        public AndroidCallManager(AndroidDevice device)
        {
            this._device = device;
            this._callItems = new CallLogList(this);
            // Routes every dispatched element that matches this XPath (a msg body whose ns
            // attribute is calllog) to OnCallin; no matching removal of the handler appears here.
            this._device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='calllog']",
                this.OnCallin);
        }

        public Session Session
        {
            get { return this._device.Session; }
        }

        public ICallItemList CallLog
        {
            get { return this._callItems; }
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return SupportedCapacitabilities; }
        }

        public event CallInEventHandler CallInNotification;

        internal void RefreshCallLog()
        {
            this._callItems.ResetSync();
        }

        void OnCallin(object sender, XmlElement el)
        {
            if (el == null) return;
            // The body is parsed as CallInMsgBody, and the as-cast below gives null if it comes
            // out as any other type.
            MsgResponsePacket msg = new MsgResponsePacket(el,
                typeof(CallInMsgBody));
            CallInMsgBody body = msg.Body as CallInMsgBody;

            // A message without a body or without an item is dropped, and no event is raised.
            if (body == null || body.item == null)
                return;

            String number = body.item.number;
            String name = body.item.name;

            this.OnCallin(new CallInEventArgs(number, name));
        }

        void OnCallin(CallInEventArgs e)
        {
            // The event field is read once into a local, so a handler removed between the null
            // check and the call cannot leave a null delegate to invoke.
            CallInEventHandler del = this.CallInNotification;
            if (del != null)
                del(this, e);
        }

        #region Clear Call Log
        public IAsyncTask ClearAll(SyncCompletedHandler completed,
            Object userState)
        {
            // Asks the device to remove the calllog media. ClearCallLogCompleted is passed as the
            // packet's response handler, and the caller's completed callback and userState are
            // passed alongside it.
            IQPacket iq = new IQPacket(IQPacketType.set, new MediaIQQuery(
                "calllog", MediaAction.remove));
            return this._device.Session.SendIQPacket(iq,
                this.ClearCallLogCompleted, completed, userState);
        }

        void ClearCallLogCompleted(Object sender, IQResponseEventArgs e)
        {
            // The local list is cleared only on a successful response; on any other state the
            // cached entries stay.
            if (e.State == IQResponseType.response)
            {
                this._callItems.ListClear();
            }
        }
        #endregion

        #region dial
        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            // No response handler or user state is passed here, only the caller's completed
            // callback.
            return this._device.Session.SendIQPacket(IQPacketType.set,
                new CallQuery(MediaAction.hangup), completed, null);
        }
        #endregion
    }
}
