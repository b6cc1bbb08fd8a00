/*
 * Represents one SMS message as a DataItem whose SmsRecord holds the fields, and moves it between
 * local state and the device through packets. Saving turns the item's change state into an
 * SmsUpdateQuery built from SmsRecord.ToNode, and OnAdded adopts the id the device returns.
 * Sending posts a chat message packet and tracks SendState through progress reports and the reply.
 * On a notify reply, ReceiveMessage refreshes the record and moves the item out of an id-0 thread
 * into the thread the device names. It then updates that thread's summary and raises an inbox
 * notification, while the owning SmsThread supplies the session and device.
 */
using System;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class SmsItem : DataItem<SmsItem.SmsRecord>
        , ISmsItem
    {
        /// <summary>
        /// Owning thread, which supplies the session for Save, the device for ReceiveMessage and
        /// the value of ThreadId; ReceiveMessage can replace it with another thread.
        /// </summary>
        private SmsThread thread;
        /// <summary>
        /// Shared by every item to make local ids; Random is not thread-safe, so each use locks on
        /// it.
        /// </summary>
        private static readonly Random idGenerator = new Random();

        /// <summary>
        /// Used for new local items: the item gets a random non-negative id and the thread's id,
        /// and other fields keep their defaults for the caller to fill.
        /// </summary>
        internal SmsItem(SmsThread thread)
        {
            this.thread = thread;

            lock (idGenerator) { this.Record.id = idGenerator.Next(); }
            this.Record.threadid = thread.Id;
        }

        /// <summary>
        /// Same random-id setup as above, also filling number, content and message type from the
        /// arguments.
        /// </summary>
        internal SmsItem(SmsThread thread, string number,
            string content, SmsType smsType)
        {
            this.thread = thread;

            lock (idGenerator) { this.Record.id = idGenerator.Next(); }
            this.Record.number = number;
            this.Record.content = content;
            this.Record.smstype = smsType;
            this.Record.threadid = thread.Id;
        }

        /// <summary>
        /// Builds an item from a device node, so the id, thread id and every other field come from
        /// the node instead of being generated.
        /// </summary>
        internal SmsItem(SmsThread thread, SmsResponse.SmsNode node)
        {
            this.thread = thread;
            this.Record.FromNode(node);
        }

        #region ISmsItem Members

        /// <summary>
        /// The setter is internal; OnAdded uses it to replace the local random id with the id the
        /// device assigned.
        /// </summary>
        public int Id
        {
            get
            {
                return this.Record.id;
            }
            internal set
            {
                this.Record.id = value;
            }
        }

        public string Number
        {
            get
            {
                return this.Record.number;
            }
            set
            {
                this.Record.number = value;
            }
        }

        public string Body
        {
            get
            {
                return this.Record.content;
            }
            set
            {
                this.Record.content = value;
            }
        }

        public SmsType SmsType
        {
            get
            {
                return this.Record.smstype;
            }
            set
            {
                this.Record.smstype = value;
            }
        }

        public DateTime Time
        {
            get
            {
                return this.Record.time;
            }
            set
            {
                this.Record.time = value;
            }
        }

        public SmsSendState SendState
        {
            get
            {
                return this.Record.sendstate;
            }
            set
            {
                this.Record.sendstate = value;
            }
        }

        public string ContactId
        {
            get
            {
                return this.Record.contactid;
            }
            set
            {
                this.Record.contactid = value;
            }
        }

        /// <summary>
        /// Reads the owning thread's id rather than Record.threadid, so after ReceiveMessage moves
        /// the item it reports the new thread; with no thread it returns 0.
        /// </summary>
        public int ThreadId
        {
            get 
            {
                if (this.thread != null)
                {
                    return this.thread.Id;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool Locked
        {
            get
            {
                return this.Record.locked;
            }
            set
            {
                this.Record.locked = value;
            }
        }

        public bool Read
        {
            get
            {
                return this.Record.read;
            }
            set
            {
                this.Record.read = value;
            }
        }

        public IAttachmentList Attachments
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region IMobileWriteSync Members

        /// <summary>
        /// Builds the save task for the current ItemState and starts it on the thread's session;
        /// when GetSaveTask returns null nothing is started and null is returned.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = this.GetSaveTask(completed, userState);
            if (task != null)
            {
                task.Start(thread.Session);
            }
            return task;
        }

        /// <summary>
        /// Chooses the update action from ItemState: Added maps to add with OnAdded, Deleted to
        /// remove, Modified to update with OnUpdated, and any other state yields null.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    return CreateUpdateTask(
                        MediaAction.add, OnAdded,
                        completed, userState);
                case DataItemState.Deleted:
                    {
                        // An item whose Id is 0 is accepted locally and reported to completed as a
                        // successful Delete with result code 0, no packet is sent, and null is
                        // returned.
                        if (this.Id == 0)
                        {
                            this.AcceptChanges();
                            if (completed != null)
                            {
                                completed(this, new SyncItemCompletedEventArgs(userState,
                                    this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                            }
                            return null;
                        }
                        return CreateUpdateTask(
                        MediaAction.remove, null,
                        completed, userState);
                    }
                case DataItemState.Modified:
                    return CreateUpdateTask(
                        MediaAction.update, OnUpdated,
                        completed, userState);
            }

            return null;
        }
        /// <summary>
        /// Wraps an SmsUpdateQuery around the record node for the current ItemState in a set
        /// IQPacket; the returned task is not started here.
        /// </summary>
        private IQQueryTask CreateUpdateTask(MediaAction action,
            IQResponseEventHandler responseHandler,
            SyncItemCompletedHandler completed,
            object userState)
        {
            IQPacket packet =
                        new IQPacket(IQPacketType.set,
                            new SmsUpdateQuery(action,
                                this.Record.ToNode(this.ItemState)));
            return new DataItemIQQueryTask(this, packet,
                responseHandler, completed, userState);
        }

        /// <summary>
        /// On a response, each returned node with a nonzero oldid makes this item take that node's
        /// id and accept its changes; other reply states and nodes are ignored.
        /// </summary>
        private void OnAdded(object sender,
            IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                SmsResponse response =
                    e.GetResponse<SmsResponse>();
                if (response.items != null)
                {
                    foreach (SmsResponse.SmsNode node in response.items)
                    {
                        if (node.oldid != 0)
                        {
                            this.Id = node.id;
                            this.AcceptChanges();
                        }
                    }
                }

            }
        }
        private void OnUpdated(object sender, IQResponseEventArgs e)
        {
        }
        #endregion

        #region ISmsItem Members


        /// <summary>
        /// Posts number and body as a chat message on the given session rather than the thread's.
        /// SendState becomes Pending at once, and OnSendResponse handles the reply, invoking a
        /// SyncCompletedHandler found in its UserState.
        /// </summary>
        public IAsyncTask Send(Session session, SyncCompletedHandler completed)
        {
            MsgBody body =
               new SmsMsgBody(this.Number, this.Body);
            MsgPacket packet =
                new MsgPacket(MsgPacketType.chat, body);
            this.SendState = SmsSendState.Pending;
            IAsyncTask task =
                session.SendMsgPacket(packet, OnSendResponse, completed);
            // Progress reports move the state from Pending to Sending before the reply arrives.
            task.ProgressChanged += OnSendProgressChanged;
            return task;
        }

        private void OnSendProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Any progress of 25 or more sets Sending, through the first branch for 50 to 99 or
            // the second otherwise; below 25, for example 10, the state is left as it is.
            if (e.ProgressPercentage < 100 && e.ProgressPercentage >= 50)
            {
                this.SendState = SmsSendState.Sending;
            }
            else if (e.ProgressPercentage >= 25)
            {
                this.SendState = SmsSendState.Sending;
            }
        }

        #endregion

        /// <summary>
        /// Applies a device message body by overwriting the record from body.sms; when body.sms is
        /// null nothing changes and no notification is raised.
        /// </summary>
        internal void ReceiveMessage(ReceiveSmsMsgBody body)
        {
            if (body.sms != null)
            {
                this.Record.FromNode(body.sms);
                int threadid = body.sms.threadid;

                SmsThread sl;

                // When the item sits in the thread with Id 0, it moves to the thread whose id the
                // device reported. If the device's list lacks that thread, one is created from the
                // message's number, contact, name, content and time; for example, threadid 7 not
                // found adds thread 7 and moves the item there.
                if (thread.Id == 0)
                {
                    sl = thread.Device.
                        ThreadList.Find(threadid);
                    if (sl == null)
                    {
                        sl = thread.Device.
                        ThreadList.Add(
                            threadid, this.Record.number, body.sms.contactid, body.sms.name,
                            this.Record.content, this.Record.time);
                    }

                    // Taken out of the old thread's list before joining the new one, and the field
                    // is switched last so the summary below updates the new thread.
                    thread.Items.ListRemove(this);

                    sl.Items.Add(this);

                    thread = sl;
                }

                // Read after any move, so the name belongs to the thread the item now sits in.
                string displayName = thread.DisplayName;
                thread.MessageCount++;
                thread.Snippet = this.Body;
                thread.Time = this.Time;

                // Accepting both marks the summary update and the refreshed record as the current
                // state before listeners are notified.
                thread.AcceptChanges();
                this.AcceptChanges();

                thread.Device.
                    RaiseSmsNotification(
                    new SmsNotificationEventArgs((ISmsThread)thread,
                    this, this.Number, displayName, this.Body, SmsDirection.Inbox));
            }
        }

        /// <summary>
        /// A notify reply counts as sent: SendState becomes Sent and the attached body is applied
        /// through ReceiveMessage, while any other reply state sets Fail. The handler from
        /// UserState is called in both cases.
        /// </summary>
        private void OnSendResponse(object sender,
            MsgResponseEventArgs e)
        {
            if (e.State == MsgResponseType.notify)
            {
                ReceiveSmsMsgBody body = e.GetBody<ReceiveSmsMsgBody>();
                this.SendState = SmsSendState.Sent;
                ReceiveMessage(body);
            }
            else
            {
                this.SendState = SmsSendState.Fail;
            }
            if (e.UserState is SyncCompletedHandler)
            {
                ((SyncCompletedHandler)e.UserState)(this,
                    e.ToSyncCompletedEventArgs(null));
            }
        }

        /// <summary>
        /// Plain field record behind an SmsItem; FromNode fills it from a device node and ToNode
        /// builds a node for an update packet.
        /// </summary>
        public class SmsRecord : DataRecord
        {
            public int id;
            public string content;
            public string number;
            public SmsType smstype;
            public DateTime time;
            public SmsSendState sendstate;
            public string contactid;
            public int threadid;
            public bool locked;
            public bool read;

            public SmsRecord()
            {
            }

            public void FromNode(SmsResponse.SmsNode node)
            {
                this.id = node.id;
                this.content = node.content;
                this.number = node.number;
                this.smstype = node.smstype;
                // FromUnixSeconds reads Unix seconds or milliseconds (values above 1e10), so the
                // milliseconds that ToNode writes read back the same.
                this.time = ConvertHelper.FromUnixSeconds(node.time);
                // Send state is a direct cast of the node's type value.
                this.sendstate = (SmsSendState)node.type;
                this.threadid = node.threadid;
                // Zero reads as false and any other value as true, so a locked value of 2 gives
                // true.
                this.locked = (node.locked == 0)?false:true;
                this.read = (node.read == 0) ? false : true;
            }

            /// <summary>
            /// Node content depends on the change state. Added sets the Add flag and falls through
            /// to copy every field as Modified does, Deleted carries only the id and the Remove
            /// flag, and any other state carries only the id.
            /// </summary>
            public SmsResponse.SmsNode ToNode(DataItemState state)
            {
                SmsResponse.SmsNode node = new SmsResponse.SmsNode();
                node.id = this.id;
                switch (state)
                {
                    case DataItemState.Added:
                        node.state = DataUpdateState.Add;
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.content = this.content;
                        node.number = this.number;
                        node.smstype = this.smstype;
                        // Written as Unix milliseconds.
                        node.time = ConvertHelper.ToUnixMilliseconds(this.time);
                        node.type = (PacketSmsSendState)this.sendstate;
                        node.threadid = this.threadid;
                        node.locked = (this.locked == false) ? 0 : 1;
                        node.read = (this.read == false) ? 0 : 1;
                        break;
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                }

                return node;
            }
        }
    }
}
