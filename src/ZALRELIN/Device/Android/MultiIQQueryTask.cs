/*
 * Runs a queue of IQ queries over a session one at a time as a single async task, with weighted
 * progress and one completion. Queries are added before Start. Each query begins only after the
 * previous one's last page arrives with a response state. An error, a cancellation or the end of
 * the queue fires completed, then completed2, and marks the task done. The done flag and a lazily
 * created ManualResetEvent, both guarded by syncObject, let WaitDone block until the chain ends
 * and report whether the final state was response.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class MultiIQQueryTask : IAsyncTask, IAsyncResult
    {

        #region Private Fields

        private Session session;
        private List<IQQueryTask> queryTasks;
        private IAsyncTask curInnerTask;
        /// <summary>
        /// Index of the running query; CurQueryTask and the progress handler read from it.
        /// </summary>
        private int curPos;
        /// <summary>
        /// Sum of all weights, computed when Start begins at position 0.
        /// </summary>
        private int totalcost;
        /// <summary>
        /// Weight of the queries finished so far.
        /// </summary>
        private int taskcost;
        private bool isDone = false;
        private bool isCancelFlag = false;

        private object syncObject;
        private object userState;
        private ManualResetEvent waitHandler;
        private SyncCompletedHandler completed;
        private SyncCompletedHandler completed2;

        #endregion


        #region Constructors

        public MultiIQQueryTask(Session session, SyncCompletedHandler completed, object userState)
            : this(session, completed, null, userState)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// State of the last finished query; it starts as response, so an empty chain counts as
        /// success in WaitDone.
        /// </summary>
        private IQResponseType state = IQResponseType.response;

        #endregion

        #region Constructors

        public MultiIQQueryTask(Session session, SyncCompletedHandler completed, SyncCompletedHandler completed2, object userState)
        {
            this.session = session;
            this.syncObject = new object();
            this.queryTasks = new List<IQQueryTask>();
            this.completed = completed;
            this.completed2 = completed2;
            this.userState = userState;
        }

        #endregion


        #region Private Methods



        private IQQueryTask CurQueryTask { get { return queryTasks[curPos]; } }

        #endregion

        #region IAsyncResult 成员

        public object AsyncState
        {
            get { return null; }
        }

        /// <summary>
        /// Double-checked lock: if the chain already finished, the handle is created already set,
        /// so a late waiter does not block; SetDone sets it under the same lock.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (waitHandler == null)
                {
                    lock (syncObject)
                    {
                        if (waitHandler == null)
                        {
                            waitHandler = new ManualResetEvent(false);
                            if (isDone)
                                waitHandler.Set();
                        }
                    }
                }
                return waitHandler;
            }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return isDone; }
        }

        #endregion

        #region IAsyncTask 成员

        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        #endregion

        #region Pubilc Methods

        public void Add(IQPacketType iqType, IQQuery query, IQResponseEventHandler handler, object userState)
        {
            Add(new IQPacket(iqType, query), handler, userState);
        }

        /// <summary>
        /// Queries must be queued before Start, because Start at position 0 sums the weights once.
        /// </summary>
        public void Add(IQPacket query, IQResponseEventHandler handler, object userState)
        {
            IQQueryTask task = new IQQueryTask(query, handler, userState);
            queryTasks.Add(task);
        }

        public void Add(IQPacket query, IQResponseEventHandler handler, object userState, int progressWeight)
        {
            Add(query, handler, null, userState, progressWeight);
        }

        public void Add(IQPacket query, IQResponseEventHandler handler, SyncPageReadHandler pageCompleted, object userState, int progressWeight)
        {
            IQQueryTask task = new IQQueryTask(query, handler, pageCompleted, null, userState, progressWeight);
            queryTasks.Add(task);
        }

        /// <summary>
        /// A null task is ignored.
        /// </summary>
        public void Add(IQQueryTask task)
        {
            if (task != null)
                queryTasks.Add(task);
        }

        /// <summary>
        /// Each page goes to the current query's handler; the chain moves on only when the last
        /// page arrives.
        /// </summary>
        private void OnPageCompleted(object sender, IQResponseEventArgs e)
        {
            IQQueryTask curTask = CurQueryTask;
            curTask.OnCompleted(sender, e);
            if (e.IsLastPage)
            {
                int newPos = curPos + 1;

                // 累加已完成的消费
                taskcost += curTask.progressWeight;
                // 设置进度
                SetProgress(taskcost * 100 / totalcost);

                state = e.State;
                // Cancellation is checked after the running query ends, so the chain reports
                // cancelled instead of starting the next query.
                if (isCancelFlag)
                {
                    state = IQResponseType.cancelled;
                    DoEvent(this, new IQResponseEventArgs(state, userState));
                }
                else if (e.State == IQResponseType.response && newPos < queryTasks.Count)
                {
                    // 上一次成功，并且还有务处理
                    Start(newPos);
                }
                else
                {
                    // 出错，或者没有需要再处理的任务
                    DoEvent(sender, e);
                }
            }
        }

        /// <summary>
        /// Converts the args with this task's userState and runs completed before completed2, then
        /// SetDone, so waiters wake only after both handlers return.
        /// </summary>
        private void DoEvent(object sender, IQResponseEventArgs e)
        {
            SyncCompletedEventArgs eventArgs = e.ToSyncCompletedEventArgs(userState);

            SyncCompletedHandler handler = completed;
            if (handler != null)
                handler(this, eventArgs);

            handler = completed2;
            if (handler != null)
                handler(this, eventArgs);

            SetDone();
        }


        #endregion


        public void Start()
        {
            Start(0);
        }

        /// <summary>
        /// Position 0 recomputes totalcost; a position past the end reports 100 and success, which
        /// is how an empty queue finishes at once.
        /// </summary>
        private void Start(int pos)
        {
            if (pos < queryTasks.Count)
            {
                if (pos == 0)
                {
                    totalcost = 0;
                    foreach (IQQueryTask task in queryTasks)
                        totalcost += task.progressWeight;
                }
                this.curPos = pos;
                IQQueryTask curTask = queryTasks[pos];
                curInnerTask = curTask.Start(session, OnPageCompleted);

                curInnerTask.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(curInnerTask_ProgressChanged);

                if (pos == 0)
                    SetProgress(0);
            }
            else
            {
                // 全部完成
                SetProgress(100);
                DoEvent(null, new IQResponseEventArgs(IQResponseType.response, userState));
            }
        }

        private void curInnerTask_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            IQQueryTask curTask = queryTasks[curPos];
            // With taskcost 1, current weight 3 and the inner task at 50%: 50*3/100 = 1, then
            // (1+1)*100/4 = 50.
            SetProgress((taskcost + e.ProgressPercentage * curTask.progressWeight / 100) * 100 / totalcost);
        }
        #region "IAsyncTask" 成员

        /// <summary>
        /// Cancels the running inner task and every queued query after it; the completion fires
        /// when the running query's last page arrives.
        /// </summary>
        public void Cancel()
        {
            isCancelFlag = true;

            if (curInnerTask != null)
                curInnerTask.Cancel();

            for (int i = this.curPos + 1; i < queryTasks.Count; i++)
            {
                IQQueryTask task = queryTasks[i];
                task.Cancel();
            }
        }

        public bool WaitDone()
        {
            return WaitDone(-1);
        }

        /// <summary>
        /// Returns true only when the chain is done and the final state is response; -1 waits
        /// without limit.
        /// </summary>
        public bool WaitDone(int millisecondsTimeout)
        {
            if (!isDone && !this.AsyncWaitHandle.WaitOne(millisecondsTimeout))
                return false;
            // If the timeout expires before the chain finishes, the wait reports failure.
            return this.state == IQResponseType.response;
        }
        #endregion

        #region Private Methods

        private void SetProgress(int progress)
        {
            System.ComponentModel.ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                // Uses the current inner task's AsyncState. Before any task has started,
                // curInnerTask is null.
                handler(this, new System.ComponentModel.ProgressChangedEventArgs(progress, curInnerTask == null ? null : curInnerTask.AsyncState));
            }
        }

        /// <summary>
        /// Takes the same lock as AsyncWaitHandle so a handle created concurrently is still set.
        /// </summary>
        private void SetDone()
        {
            lock (syncObject)
            {
                isDone = true;
                if (waitHandler != null)
                    waitHandler.Set();
            }
        }

        #endregion
    }
}
