/*
 * Holds the messages of one SmsThread and syncs them with the device. Load asks SmsOperator for
 * every message or only the thread's own, and OnItemsLoaded rebuilds the list from the reply and
 * accepts each item. It then writes the message count and unread count back to the thread, plus
 * the last snippet and time for a thread with Id 0. Save bundles each changed item's own save task
 * into one MultiIQQueryTask, and OnSaveCompleted refreshes the thread's count. syncState moves
 * from Loading or Saving to Loaded, or to Error on a failed load.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class SmsItemList : DataItemList<SmsItem, ISmsItem>,ISmsItemList
    {
        /// <summary>
        /// Owning thread, which gives the session, the id to load by and the target for count and
        /// snippet updates.
        /// </summary>
        private SmsThread thread;

        internal SmsItemList(SmsThread thread)
        {
            this.thread = thread;
        }

        #region ISmsItemList Members

        /// <summary>
        /// Counts every item with Read false, whatever its send state; OnItemsLoaded counts only
        /// unread inbox items for the thread's UnReadCount, so the two can differ.
        /// </summary>
        public int UnreadCount
        {
            get
            {
                int count = 0;
                foreach (ISmsItem item in this)
                {
                    if (!item.Read)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        #endregion
        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Load | MobileSyncMethods.Save;
            }
        }

        /// <summary>
        /// Set by Load and Save and by their completion handlers; exposed only for reading.
        /// </summary>
        private SyncState syncState;

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read | MobileSyncSupports.Write;
            }
        }
         #endregion

        #region IMobileReadSync Members

        /// <summary>
        /// A thread flagged as holding all messages loads every message, and any other thread loads
        /// by its Id; OnItemsLoaded handles the reply.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Loading;
            if (thread.IsAllThread)
            {
                return SmsOperator.LoadSms(
                    thread.Session,
                    OnItemsLoaded,
                    callback,
                    userState);
            }
            else
            {
                return SmsOperator.LoadSms(
                    thread.Session,
                    thread.Id,
                    OnItemsLoaded,
                    callback, userState);
            }
        }
        private void OnItemsLoaded(object sender,
            IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // Cleared only on a successful reply, so after a failure the existing items stay.
                this.ListClear();

                int unreadCount = 0;

                SmsResponse response =
                    e.GetResponse<SmsResponse>();
                if (response.items != null)
                {
                    foreach (SmsResponse.SmsNode node in response.items)
                    {
                        // Items come straight from nodes and are accepted right after ListAdd, so
                        // a freshly loaded list holds no pending changes.
                        SmsItem item = new SmsItem(this.thread, node);
                        // Only inbox messages count as unread here, so an unread sent message is
                        // not counted.
                        if (item.SendState == SmsSendState.InBox)
                        {
                            if (!item.Read)
                            {
                                unreadCount++;
                            }
                        }
                        this.ListAdd(item);
                        item.AcceptChanges();
                    }
                }
                thread.MessageCount = this.Count;
                thread.UnReadCount = unreadCount;
                thread.AllRead = (unreadCount == 0);
                // For the thread with Id 0 the summary comes from the last item; with 3 items,
                // this[2] gives the snippet and time.
                if ((thread.Id == 0) && this.Count > 0)
                {
                    ISmsItem si = this[this.Count - 1];
                    thread.Snippet = si.Body;
                    thread.Time = si.Time;
                }
                thread.AcceptChanges();
                syncState = SyncState.Loaded;
            }
            else
            {
                syncState = SyncState.Error;
            }
            // The caller's handler is taken from the reply's UserState and is called on success
            // and on failure alike.
            if (e.UserState is SyncCompletedHandler)
            {
                ((SyncCompletedHandler)e.UserState)(this,
                    e.ToSyncCompletedEventArgs(null));
            }
        }
        #endregion
        #region IMobileWriteSync Members

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return this.Save(callback, null, userState);
        }

        /// <summary>
        /// Each item in GetChanges contributes the task its GetSaveTask builds for its own state.
        /// The per-item callback goes to those tasks and allCompleted to the combined task.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted,
            SyncItemCompletedHandler callback, object userState)
        {
            syncState = SyncState.Saving;
            MultiIQQueryTask task =
                   new MultiIQQueryTask(
                        thread.Session, 
                        OnSaveCompleted,
                        allCompleted, userState);
            foreach (SmsItem c in this.GetChanges())
            {
                task.Add(c.GetSaveTask(callback,userState));
            }
            task.Start();
            return task;
        }
        private void OnSaveCompleted(object sender,
            SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                // If the thread had no pending edits, the count and summary changes are made
                // inside an edit and then accepted, so the thread stays unchanged; if it already
                // had edits, these changes join them.
                bool iseditnow = (thread.ItemState == DataItemState.Unchanged);
                if (iseditnow)
                {
                    thread.BeginEdit();
                }

                thread.MessageCount = this.Count;
                if ((thread.Id == 0) && this.Count > 0)
                {
                    ISmsItem si = this[this.Count - 1];
                    thread.Snippet = si.Body;
                    thread.Time = si.Time;
                }
                if (iseditnow)
                {
                    thread.EndEdit();
                    thread.AcceptChanges();
                }

                syncState = SyncState.Loaded;
            }

        }
        #endregion
        #region ISmsItemList Members

        ISmsItem ISmsItemList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Linear search that returns the first item with the id, or null.
        /// </summary>
        public SmsItem Find(int id)
        {
            foreach (SmsItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a local item in this thread with a random id, the current time and send state
        /// InBox, then adds it through the base list.
        /// </summary>
        public SmsItem Add(SmsType smsType, string number, string body)
        {
            SmsItem item = new SmsItem(thread);
            item.SmsType = smsType;
            item.Number = number;
            item.Body = body;
            item.Time = DateTime.Now;
            item.SendState = SmsSendState.InBox;
            base.Add((ISmsItem)item);

            return item;
        }

        ISmsItem ISmsItemList.Add(SmsType smsType, string number, string body)
        {
            return this.Add(smsType, number, body);
        }

        ISmsItem ISmsItemList.this[int index]
        {
            get { return base[index]; }
        }

        void ISmsItemList.Clear()
        {
            this.Clear();
        }

        bool ISmsItemList.Remove(ISmsItem item)
        {
            return base.Remove(item);
        }

        void ISmsItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        #endregion
        #region IMobileReadSync Members

        int IMobileReadSync.SyncVersion
        {
            get 
            {
                return this.SyncVersion;
            }
        }
        #endregion
    }
}
