/*
 * Keeps the device's SMS threads and syncs them through the manager's command session. Load asks
 * SmsOperator for the thread list, and OnThreadsLoaded rebuilds the list from the reply. It then
 * builds an extra thread with Id 0, loads that thread's messages synchronously and keeps it only
 * when it has any. Save bundles each changed thread's save task into one MultiIQQueryTask. Find
 * looks threads up by id or by number set, and Add builds new threads that share the same manager.
 */
using System;
using System.Collections.Generic;
using AndroidApps;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class SmsThreadList : DataItemList<SmsThread, ISmsThread> ,
        ISmsThreadList
    {
        /// <summary>
        /// Source of the command session, the device's contact manager, and the manager each new
        /// thread receives.
        /// </summary>
        private AndroidSmsManager smsManager;

        internal SmsThreadList(AndroidSmsManager smsManager)
        {
            this.smsManager = smsManager;
        }

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get 
            {
                return MobileSyncMethods.Load | MobileSyncMethods.Save;
            }
        }

        private SyncState syncState;

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            internal set
            {
                syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read | MobileSyncSupports.Write;
            }
        }

        /// <summary>
        /// Drops every thread without any device traffic and returns the state to None.
        /// </summary>
        internal void Reset()
        {
            syncState = SyncState.None;
            this.ListClear();
        }
        #endregion

        #region IMobileReadSync Members

        /// <summary>
        /// Only OnThreadsLoaded is registered as the reply handler; the callback and userState are
        /// passed on to SmsOperator.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Loading;
            return
                SmsOperator.LoadThreads(
                    smsManager.CommandSession,
                    OnThreadsLoaded,
                    callback, userState);
        }
        private void OnThreadsLoaded(object sender,
            IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // Cleared only on a successful reply; a failure keeps the previous threads.
                this.ListClear();

                SmsThreadResponse response =
                    e.GetResponse<SmsThreadResponse>();
                if (response.items != null)
                {
                    // Contacts are loaded before any thread is built from the nodes, and only when
                    // the reply has items.
                    smsManager.Device.ContactManager.
                       EnsureLoaded();
                    foreach (SmsThreadResponse.SmsThreadNode node in response.items)
                    {
                        SmsThread smsList = new SmsThread(smsManager, node);
                        base.Add((ISmsThread)smsList);
                        // Accepted right after adding, so loaded threads carry no pending changes.
                        smsList.AcceptChanges();
                    }
                }
                // Thread with Id 0 built with empty number, name and content, contact 0 and the
                // current time; it collects messages through its own Items list.
                SmsThread other = new SmsThread(smsManager,
                0, string.Empty, 0, string.Empty, string.Empty, DateTime.Now, false);
                IAsyncTask t = other.Items.Load(null, null);
                // Waits with no timeout (-1) for the load, so this handler blocks until those
                // messages arrive; the thread is added only if at least one came back.
                t.WaitDone(-1);
                if (other.Items.Count > 0)
                {
                    base.Add((ISmsThread)other);
                    other.AcceptChanges();
                }

                syncState = SyncState.Loaded;
            }
            else
            {
                syncState = SyncState.Error;
            }
        }

        #endregion
        #region IMobileWriteSync Members

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return this.Save(callback, null, userState);
        }

        /// <summary>
        /// Each changed thread from GetChanges adds its own save task, and the combined task
        /// reports to OnSaveCompleted and allCompleted.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted,
            SyncItemCompletedHandler callback, object userState)
        {
            syncState = SyncState.Saving;
            MultiIQQueryTask task =
                new MultiIQQueryTask(
                    smsManager.CommandSession,
                    OnSaveCompleted,
                    allCompleted,
                    userState);

            foreach (SmsThread c in this.GetChanges())
            {

                task.Add(c.GetSaveTask(callback, userState));
            }
            task.Start();

            return task;
        }
        private void OnSaveCompleted(object sender,
            SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                // Only a successful result moves the state to Loaded; any other result leaves it
                // at Saving.
                syncState = SyncState.Loaded;
            }
        }

        #endregion 

        #region ISmsThreadList Members

        ISmsThread ISmsThreadList.Find(int id)
        {
            return this.Find(id);
        }

        /// <summary>
        /// Linear search that returns the first thread with the id, or null.
        /// </summary>
        public SmsThread Find(int id)
        {
            foreach (SmsThread c in this)
            {
                if (c.Id == id)
                {
                    return c;
                }
            }
            return null;
        }

        ISmsThread ISmsThreadList.Find(string[] numbers)
        {
            return this.Find(numbers);
        }

        /// <summary>
        /// Returns the first thread whose Numbers match according to Utils.StringArrayEquals, or
        /// null.
        /// </summary>
        public SmsThread Find(string[] numbers)
        {

            foreach (SmsThread c in this)
            {
                if (Utils.StringArrayEquals(c.Numbers, numbers))
                {
                    return c;
                }
            }
            return null;

        }

        ISmsThread ISmsThreadList.Add(int id, string[] numbers, DateTime time)
        {
            SmsThread smsList =
                new SmsThread(smsManager, id, numbers, time);
            base.Add((ISmsThread)smsList);
            return smsList;
        }

        /// <summary>
        /// Delegates with empty number, name and content, contact 0 and the current time.
        /// </summary>
        ISmsThread ISmsThreadList.Add(int id)
        {
            return Add(id,string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
        }

        /// <summary>
        /// Builds the thread with the shared manager and adds it through the base list;
        /// ReceiveMessage uses this for threads the device reports that the list lacks.
        /// </summary>
        public SmsThread Add(int id, string number,
             int contactId, string name,string content, DateTime time)
        {
            SmsThread smsList =
                new SmsThread(smsManager, id,number, contactId,name,content, time);
            base.Add((ISmsThread)smsList);
            return smsList;
        }

        #endregion

        #region ISmsThreadList Members

        ISmsThread ISmsThreadList.this[int index]
        {
            get { return base[index]; }
        }

        void ISmsThreadList.Clear()
        {
            this.Clear();
        }

        bool ISmsThreadList.Remove(ISmsThread item)
        {
            return base.Remove(item);
        }

        void ISmsThreadList.RemoveAt(int index)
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
