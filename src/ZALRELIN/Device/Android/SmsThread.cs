/*
 * Represents one SMS conversation and keeps its summary (message count, unread count, snippet,
 * time, read flag, numbers and contact names) in a ThreadRecord that converts to and from protocol
 * nodes. A thread with Id 0 exists only locally, so Load rebuilds its summary from its own message
 * list, while a thread with an Id is read back with an IQ get. Save picks an add, remove or update
 * request from the item state, and after an add takes the device-assigned id from the reply.
 * Contact names are resolved by number through the device's contact collection.
 */
using System;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class SmsThread : DataItem<SmsThread.ThreadRecord>, ISmsThread
    {
        private AndroidSmsManager _device;
        private SmsItemList _items;
        private bool _all;

        public class ThreadRecord : DataRecord
        {
            public int id;
            public int msgcount;
            public int unreadcount;
            public string snippet;
            public DateTime time;
            public bool read;
            public string[] numbers;
            public SmsContactName[] names;

            public ThreadRecord() { }

            /// <summary>
            /// Numbers arrive as one semicolon-separated string, e.g. "5551;5552" becomes two
            /// entries, and a null string gives an empty array; any non-zero read value means read.
            /// </summary>
            public void FromNode(SmsThreadResponse.SmsThreadNode node)
            {
                this.id = node.id;
                this.msgcount = node.msgcount;
                this.unreadcount = node.unreadcount;
                this.snippet = node.snippet;
                this.read = node.read == 0 ? false : true;
                if (node.numbers != null)
                    this.numbers = node.numbers.Split(';');
                else
                    this.numbers = new string[0];

                // FromUnixSeconds reads Unix seconds or milliseconds (values above 1e10).
                this.time = ConvertHelper.FromUnixSeconds(node.time);
            }

            /// <summary>
            /// The node always carries the id; Added fills every field, Modified only the read
            /// flag, and any other state, such as Deleted, sends the id alone.
            /// </summary>
            public SmsThreadResponse.SmsThreadNode ToNode(DataItemState state)
            {
                SmsThreadResponse.SmsThreadNode node = new SmsThreadResponse.SmsThreadNode();
                node.id = this.id;

                switch (state)
                {
                    case DataItemState.Added:
                        node.msgcount = this.msgcount;
                        node.unreadcount = this.unreadcount;
                        node.snippet = this.snippet;
                        node.read = (this.read == false) ? 0 : 1;
                        // A null numbers array leaves the node's numbers unset.
                        if (numbers != null)
                            node.numbers = String.Join(";", this.numbers);
                        // Written as milliseconds, which FromNode reads back the same.
                        node.time = ConvertHelper.ToUnixMilliseconds(this.time);
                        break;
                    case DataItemState.Modified:
                        node.read = (this.read == false) ? 0 : 1;
                        break;
                }
                return node;
            }
        }

        /// <summary>
        /// Builds from a device node and resolves names at once; the other constructors take
        /// numbers or a single number directly.
        /// </summary>
        internal SmsThread(AndroidSmsManager device, SmsThreadResponse.SmsThreadNode node)
        {
            _device = device;
            _items = new SmsItemList(this);
            Record.FromNode(node);
            LoadNames();
        }

        internal SmsThread(AndroidSmsManager device, int id, string[] numbers, DateTime time)
        {
            _device = device;
            _items = new SmsItemList(this);
            Record.id = id;
            Record.numbers = numbers;
            Record.time = time;
            LoadNames();
        }

        internal SmsThread(AndroidSmsManager device, int id, string number, int contactId, string contactName, string snippet, DateTime time)
            : this(device, id, number, contactId, contactName, snippet, time, false) { }

        /// <summary>
        /// When no contact name is passed, one lookup by a non-empty number fills id and name; the
        /// names array always gets exactly one entry, even for an empty number.
        /// </summary>
        internal SmsThread(AndroidSmsManager device, int id, string number, int contactId, string contactName, string snippet, DateTime time, bool all)
        {
            _device = device;
            _items = new SmsItemList(this);
            _all = all;
            Record.id = id;
            Record.snippet = snippet;
            Record.time = time;

            if (String.IsNullOrEmpty(contactName))
            {
                if (!String.IsNullOrEmpty(number))
                {
                    IContact contact = device.Device.ContactManager.ContactCollection.FindByNumber(number);
                    if (contact != null)
                    {
                        contactId = contact.Id;
                        contactName = contact.FullName;
                    }
                }
            }

            this.Record.numbers = new string[] { number };
            this.Record.names = new SmsContactName[]{
                new SmsContactName
                {
                    Number = number,
                    ContactId = contactId,
                    ContactName = contactName
                },
            };
        }

        #region ISmsThread Members

        ISmsItemList ISmsThread.Items
        {
            get { return _items; }
        }

        #endregion

        internal AndroidSmsManager Device
        {
            get { return _device; }
        }

        public Protocols.Session Session
        {
            get { return _device.CommandSession; }
        }

        /// <summary>
        /// Zero marks a thread not yet stored on the device; Load and GetSaveTask branch on it.
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            internal set { Record.id = value; }
        }

        public int MessageCount
        {
            get { return Record.msgcount; }
            set { Record.msgcount = value; }
        }

        public int UnReadCount
        {
            get { return Record.unreadcount; }
            set { Record.unreadcount = value; }
        }

        public string Snippet
        {
            get { return Record.snippet; }
            set { Record.snippet = value; }
        }

        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        public bool AllRead
        {
            get { return Record.read; }
            set { Record.read = value; }
        }

        public string[] Numbers
        {
            get { return Record.numbers; }
        }

        /// <summary>
        /// Loads names lazily when missing and returns the first entry's contact name, which is
        /// null when that number matched no contact; an empty string comes back only when there are
        /// no names at all.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Record.names == null || Record.names.Length == 0)
                {
                    this.LoadNames();
                }

                if (Record.names != null && Record.names.Length > 0)
                    return Record.names[0].ContactName;
                else
                    return string.Empty;
            }
        }

        public SmsContactName[] Names
        {
            get
            {
                if (Record.names == null || Record.names.Length == 0)
                {
                    this.LoadNames();
                }
                return Record.names;
            }
            set { Record.names = value; }
        }

        public SmsItemList Items
        {
            get { return _items; }
        }

        public bool IsAllThread
        {
            get { return _all; }
        }

        /// <summary>
        /// Each number maps to one entry in the same order, and unmatched numbers keep only the
        /// number; a null or empty numbers array leaves names unchanged.
        /// </summary>
        private void LoadNames()
        {
            if (Record.numbers == null)
                return;
            if (Record.numbers.Length == 0)
                return;

            ContactList contacts = _device.Device.ContactManager.ContactCollection;
            System.Collections.Generic.List<SmsContactName> smsContactList = new System.Collections.Generic.List<SmsContactName>();

            foreach (string number in Record.numbers)
            {
                IContact contact = contacts.FindByNumber(number);
                SmsContactName smsContactName;
                if (contact != null)
                {
                    smsContactName = new SmsContactName
                    {
                        Number = number,
                        ContactId = contact.Id,
                        ContactName = contact.FullName
                    };
                }
                else
                {
                    smsContactName = new SmsContactName
                    {
                        Number = number,
                    };
                }

                smsContactList.Add(smsContactName);
            }

            Record.names = smsContactList.ToArray();
        }

        // DataItem interface
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            if (this.Id == 0)
            {
                // 如果是新的短信，并且已经编辑过
                if (this.ItemState != DataItemState.Unchanged)
                {
                    // The summary mirrors the last message in the list, e.g. with three items the
                    // snippet and time come from Items[2].
                    int count = this.Items.Count;
                    if (count > 0)
                    {
                        ISmsItem item = this.Items[count - 1];

                        Record.msgcount = count;
                        Record.unreadcount = this.Items.UnreadCount;
                        Record.snippet = item.Body;
                        Record.time = item.Time;
                    }
                    else
                    {
                        // An edited local thread with no messages is cleared, including its
                        // numbers and names.
                        Record.msgcount = 0;
                        Record.unreadcount = 0;
                        Record.snippet = string.Empty;
                        Record.time = DateTime.MinValue;
                        Record.numbers = new string[0];
                        Record.names = new SmsContactName[0];
                    }
                }

                // 如果是新的，那么什么都不需要请求
                return new DummyAsyncTask(true,completed,userState);
            }
            else
            {
                // A stored thread is re-read by id, and OnReadThreadResponse applies the reply.
                SmsThreadQuery body = new SmsThreadQuery(MediaAction.read,this.Id);
                IQPacket packet = new IQPacket(IQPacketType.get, body);
                return Session.SendIQPacket(packet, OnReadThreadResponse, completed, userState);
            }
        }

        void OnReadThreadResponse(object sender,IQResponseEventArgs e)
        {
            // Error replies leave the record untouched.
            if (e.State == IQResponseType.response)
            {
                SmsThreadResponse response = e.GetResponse<SmsThreadResponse>();

                if (response.items != null && response.items.Length > 0)
                {
                    // Only the first returned node is used, after which local edits are accepted.
                    SmsThreadResponse.SmsThreadNode node = response.items[0];
                    Record.FromNode(node);

                    AcceptChanges();
                }
                else if (ItemState != DataItemState.Unchanged)
                {
                    // 需要清空空的内容
                    if (this.Items.Count == 0)
                    {
                        // A thread the device no longer returns, with edits and no local messages,
                        // is cleared inside an edit and accepted; if messages remain it stays as
                        // it is.
                        this.BeginEdit();

                        Record.msgcount = 0;
                        Record.unreadcount = 0;
                        Record.snippet = string.Empty;
                        Record.time = DateTime.MinValue;
                        Record.numbers = new string[0];
                        Record.names = new SmsContactName[0];

                        this.EndEdit();
                        AcceptChanges();
                    }

                    // 这个短信线程没有返回结果
                    // 有可能会返回已经被清空了
                }
            }
        }

        /// <summary>
        /// Starts the task on the command session when there is one; null comes back when nothing
        /// needs sending, including a deleted thread that was never stored.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask query = this.GetSaveTask(completed, userState);
            if (query != null)
            {
                IAsyncTask task = query.Start(_device.CommandSession);
            }
            return query;
        }

        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    // 需要请求服务器获得编号
                    return OnSaveOperate(MediaAction.add, OnAddThreadResponse, completed, userState);
                case DataItemState.Deleted:
                    // A deleted thread with Id 0 never reached the device, so the deletion is
                    // accepted locally and completed reports success at once, before null is
                    // returned.
                    if (this.Id != 0)
                    {
                        return OnSaveOperate(MediaAction.remove, null, completed, userState);
                    }
                    else
                    {
                        this.AcceptChanges();
                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                        }
                    }
                    break;
                case DataItemState.Modified:
                    return OnSaveOperate(MediaAction.update, new IQResponseEventHandler(this.OnUpdateThreadResponse), completed, userState);
            }
            // Unchanged and any other state need no request.
            return null;
        }

        IQQueryTask OnSaveOperate(MediaAction action, IQResponseEventHandler handler, SyncItemCompletedHandler completed, object userState)
        {
            // ToNode trims the payload by state, so a remove carries only the id.
            SmsThreadUpdateQuery body = new SmsThreadUpdateQuery(action, this.Record.ToNode(this.ItemState));

            IQPacket packet = new IQPacket(IQPacketType.set, body);
            // A remove passes a null handler, so no reply is applied to the record for it.
            return new DataItemIQQueryTask(this, packet, handler, completed, userState);
        }

        void OnAddThreadResponse(object sender,IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                SmsThreadResponse response = e.GetResponse<SmsThreadResponse>();
                if (response.items != null)
                {
                    // Only the first node is read: its id becomes the thread id, e.g. a reply with
                    // id 42 turns Id from 0 to 42.
                    foreach (SmsThreadResponse.SmsThreadNode node in response.items)
                    {
                        this.BeginEdit();
                        this.Id = node.id; // 返回列表的 [0].id
                        this.EndEdit();

                        AcceptChanges();
                        return;
                    }
                }
            }

            // 失败了才到这里
            this.BeginEdit();
            // An error reply or an empty node list sets Id back to 0, so the thread is treated as
            // local again.
            this.Id = 0;
            this.EndEdit();
            this.AcceptChanges();
        }

        void OnUpdateThreadResponse(object sender,IQResponseEventArgs e)
        {
            // 无需理睬服务器的返回，客户端总是正确的
        }

        public ISmsItem SendSms(string toNumber,string content,SmsType smsType,SyncCompletedHandler completed,out IAsyncTask task)
        {
            // An empty number or empty content adds nothing and yields null for both the item and
            // the task.
            if (string.IsNullOrEmpty(toNumber))
            {
                task = null;
                return null;
            }

            if (string.IsNullOrEmpty(content))
            {
                task = null;
                return null;
            }

            // The message joins this thread's list before sending, so it is already in Items while
            // the send runs.
            SmsItem item = this.Items.Add(smsType, toNumber, content);
            task = item.Send(this._device.CommandSession, completed);
            return item;
        }
    }
}
