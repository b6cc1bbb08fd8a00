/*
 * Keeps the device's SMS in two views, a list of conversation threads and one flat pseudo-thread
 * holding every message, and reaches the device through the owner's command session. Messages
 * pushed by the device arrive through the packet handler registered in the constructor. Each one
 * updates both views and then raises SmsNotification. Sending, clearing all messages and reading
 * or changing the default SMS app go out as IQ packets, and reading the default app blocks for the
 * device's answer. m_currentSmsApp is shared between the DefaultSmsApp getter, which fills it, and
 * the IsDefaultSmsApp setter, which restores it.
 */
using System;
using System.Xml;
using System.Xml.XPath;

using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android;
using ZALRELIN.Device;

namespace AndroidApps
{
    internal class AndroidSmsManager : ISmsManager, IDefaultSMSAppManager, IMobileClearAll
    {
        private AndroidDevice m_owner;
        private const SmsCapacitabilities m_Capacitabilities = SmsCapacitabilities.SendMsg | SmsCapacitabilities.Receive | SmsCapacitabilities.AddToDevice | SmsCapacitabilities.DeleteFromDevice;
        /// <summary>
        /// Conversations keyed by thread id; OnSmsHandler creates an entry when a message arrives
        /// for an id it cannot find.
        /// </summary>
        private SmsThreadList m_smsThreads;
        private const string m_tagSms = "/msg/body[@ns='sms']";
        /// <summary>
        /// Pseudo-thread with id 0 whose item list is the flat list of every message; it gets its
        /// own SmsItem instance of each incoming message, separate from the one in the message's
        /// real thread.
        /// </summary>
        private SmsThread m_allSms;

        /// <summary>
        /// Package of the last default SMS app other than this one, as reported by the device; null
        /// until a DefaultSmsApp read gets such an answer.
        /// </summary>
        private string m_currentSmsApp;

        /// <summary>
        /// The handler is registered on the owner's session as it is at construction, so pushed SMS
        /// packets are handled from then on.
        /// </summary>
        public AndroidSmsManager(AndroidDevice owner)
        {
            m_owner = owner;
            m_smsThreads = new SmsThreadList(this);
            m_allSms = new SmsThread(this, 0, string.Empty, 0, string.Empty, string.Empty, DateTime.Now, true);

            //  add packet handler to session SMS message packet
            m_owner.Session.PacketDispatcher.AddHandler(m_tagSms, OnSmsHandler);
        }

        #region ISmsManeger

        ISmsThreadList ISmsManager.Threads
        {
            get { return m_smsThreads; }
        }

        ISmsItemList ISmsManager.AllSms
        {
            get { return m_allSms.Items; }
        }
        #endregion

        #region IDefaultSmsApp

        public bool SupportDefaultSmsApp
        {
            get
            {
                //Default sms app started by android system version code 9
                return (this.m_owner.DeviceInfo.AndroidVersionCode >= AndroidVersionCode.KitKat);
            }
        }
        public bool IsDefaultSmsApp
        {
            get
            {
                // Reads DefaultSmsApp, so on supported versions each check costs a device round
                // trip that can block for up to 20 seconds.
                return string.Equals(DefaultSmsApp, DaemonConfig.AppPackage, StringComparison.InvariantCultureIgnoreCase);
            }
            set
            {
                string appId;
                if (value)
                {
                    appId = DaemonConfig.AppPackage;
                }
                else
                {
                    // Turning it off restores the package cached by an earlier DefaultSmsApp read;
                    // if none was cached, null is passed on.
                    appId = m_currentSmsApp;
                }
                this.DefaultSmsApp = appId;
            }
        }

        public string DefaultSmsApp
        {
            get
            {
                // Fallback value: the cached other app, else this app's package. It is returned
                // when the feature is unsupported, the device sends no response, or the wait times
                // out.
                string smsAppId = m_currentSmsApp;
                if(string.IsNullOrEmpty(smsAppId))
                {
                    smsAppId = DaemonConfig.AppPackage;
                }
                if (this.SupportDefaultSmsApp)
                {
                    IAsyncTask task = this.CommandSession.SendIQPacket(
                        new IQPacket(IQPacketType.get,
                        new MediaIQQuery("installedappinfo", MediaAction.smsapp)),
                        delegate(object sender, IQResponseEventArgs e)
                        {
                            if (e.State == IQResponseType.response)
                            {
                                InstallAppResponse r = e.GetResponse<InstallAppResponse>();
                                // Caches another app's package so IsDefaultSmsApp can switch back
                                // to it later; this app's own is not cached.
                                smsAppId = r.item.packagename;
                                if (!string.Equals(smsAppId, DaemonConfig.AppPackage, StringComparison.InvariantCultureIgnoreCase))
                                    m_currentSmsApp = smsAppId;
                            }
                        }, this);
                    if (task != null)
                    {
                        // Blocks the caller for up to 20 seconds; on timeout the request is
                        // cancelled and whatever smsAppId holds is returned.
                        if (!task.WaitDone(20000))
                        {
                            task.Cancel();
                        }
                    }
                }
                return smsAppId;
            }
            set
            {
                // Nothing waits for or reads the reply, and versions below KitKat send nothing at
                // all.
                if (SupportDefaultSmsApp)
                {
                    IAsyncTask task = this.CommandSession.SendIQPacket(
                                        new IQPacket(IQPacketType.set,
                                        new AppInfoQuery(MediaAction.smsapp, value)),
                                        (IQResponseEventHandler)null, null);
                }
            }
        }
        #endregion

        #region IAndroidDeviceSmsManager

        public int SMSCount
        {
            get
            {
                // Once the flat list is fully loaded its count is used; before that the total is
                // the sum of per-thread counts, e.g. threads holding 3 and 5 items give 8.
                if (m_allSms.Items.SyncState == SyncState.Loaded)
                    return m_allSms.Items.Count;
                
                int count = 0;
                foreach (SmsThread thread in m_smsThreads)
                {
                    count += thread.Items.Count;
                }
                return count;
            }
        }

        public Session CommandSession
        {
            get { return this.m_owner.Session; }
        }
        public AndroidDevice Device
        {
            get { return m_owner; }
        }
        public SmsThreadList ThreadList
        {
            get { return this.m_smsThreads; }
        }
        public SmsItemList AllSmsItems
        {
            get { return this.m_allSms.Items; }
        }

        #endregion 

        #region ISmsManager Members

        public SmsCapacitabilities Capacitabilities
        {
            get { return m_Capacitabilities; }
        }

        #endregion

        /// <summary>
        /// Resets the thread list and empties the flat list locally only; nothing is sent to the
        /// device.
        /// </summary>
        internal void ClearThreads()
        {
            m_smsThreads.Reset();
            m_allSms.Items.ListClear();
        }

        #region Send SMS

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            // A null or empty number or content returns null with a null task and sends nothing.
            // Otherwise the item is added to the flat list before Send runs, and completion is
            // reported through the returned task.
            if (!string.IsNullOrEmpty(toNumber) && !string.IsNullOrEmpty(content))
            {
                ZALRELIN.Device.Android.SmsItem item = m_allSms.Items.Add(smsType, toNumber, content);
                task = item.Send(this.m_owner.Session, completed);
                return item;
            }
            task = null;
            return null;
        }
        #endregion

        #region IMoblieClearAll
        /// <summary>
        /// On success the thread list and the flat all-messages list are emptied, and the thread
        /// list is marked synced.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // Asks the device to remove all SMS. The local lists change only after a response
            // arrives, and any other reply state marks the thread list as Error while leaving its
            // contents in place.
            return this.CommandSession.SendIQPacket(
                           new IQPacket(IQPacketType.set,
                           new MediaIQQuery("sms", MediaAction.remove)),
                           delegate(object sender, IQResponseEventArgs e)
                           {
                               if (e.State == IQResponseType.response)
                               {
                                   m_smsThreads.ListClear();
                                   m_allSms.Items.ListClear();
                                   this.m_smsThreads.SyncState = SyncState.Loaded;
                               }
                               else
                               {
                                   this.m_smsThreads.SyncState = SyncState.Error;
                               }
                           }, completed, userState);
        }
        #endregion


        #region Handle Received SMS
        /// <summary>
        /// Runs for each pushed packet matching m_tagSms; packets that carry no sms body are
        /// ignored.
        /// </summary>
        private void OnSmsHandler(object sender, XmlElement body)
        {
            if (body == null)
                return;

            MsgResponsePacket packet = new MsgResponsePacket(body, typeof(ReceiveSmsMsgBody));
            ReceiveSmsMsgBody msg = packet.Body as ReceiveSmsMsgBody;
            if (msg == null || msg.sms == null)
                return;
            // Packets whose id begins with "PC" are dropped before any list is touched, so they
            // update nothing and raise no notification.
            if (packet.Id.StartsWith("PC"))
                return;

            // Always Inbox here, so every received message raises the unread counts in both views.
            SmsDirection direction = SmsDirection.Inbox;

            //  update sms thread list
            ZALRELIN.Device.Android.SmsItem smsItem = null;
            string smsName = msg.sms.name;


            int threadId = msg.sms.threadid;
            int contactId = msg.sms.contactid;

            // For an unknown thread id, a thread is built from this message's number, contact,
            // name, text and time, with the time converted from Unix seconds.
            SmsThread thread = m_smsThreads.Find(threadId);
            if (thread == null)
            {
                thread = m_smsThreads.Add(
                    threadId,
                    msg.sms.number,
                    contactId,
                    smsName,
                    msg.sms.content,
                    ConvertHelper.FromUnixSeconds(msg.sms.time));
            }
            if (thread != null)
            {
                // The thread's preview text and time take the new message's values, the counters
                // are raised, and then both item and thread accept their changes.
                smsItem = new ZALRELIN.Device.Android.SmsItem(thread, msg.sms);
                thread.Items.Add(smsItem);
                thread.MessageCount++;
                thread.Snippet = smsItem.Body;
                thread.Time = smsItem.Time;
                if (direction == SmsDirection.Inbox)
                {
                    thread.UnReadCount++;
                    thread.AllRead = false;
                }
                smsItem.AcceptChanges();
                thread.AcceptChanges();
            }
            // When the message carries no name, the notification uses the thread's display name
            // instead.
            if (string.IsNullOrEmpty(smsName))
            {
                smsName = thread.DisplayName;
            }


            //  update sms manager
            ZALRELIN.Device.Android.SmsItem newSmsItem = new ZALRELIN.Device.Android.SmsItem(this.m_allSms, msg.sms);
            this.m_allSms.Items.Add(newSmsItem);
            this.m_allSms.MessageCount++;
            this.m_allSms.Snippet = newSmsItem.Body;
            this.m_allSms.Time = newSmsItem.Time;
            if (direction == SmsDirection.Inbox)
            {
                this.m_allSms.UnReadCount++;
                this.m_allSms.AllRead = false;
            }

            //  fire event
            this.RaiseSmsNotification(new SmsNotificationEventArgs(thread, smsItem, msg.sms.number, smsName, msg.sms.content, direction));
            
        }

        internal void RaiseSmsNotification(SmsNotificationEventArgs e)
        {
            // The delegate is copied before the null check, so a handler removed in between cannot
            // lead to a call on null.
            SmsNotificationEventHandler handler = SmsNotification;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region ISmsManager Members ISmsManager Members


        public event SmsNotificationEventHandler SmsNotification;

        #endregion
    }
}
