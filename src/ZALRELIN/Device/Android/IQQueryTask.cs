/*
 * Holds an IQ packet and its callbacks until Start sends it through the session, and from then on
 * forwards state, waiting and cancelling to the task the session returns. The session reports each
 * response page to OnCompleted, which runs the IQ handler on every page and the sync handler only
 * on the last one. DataIQQueryTask adds a per-item completion that carries a sync object and an
 * action. DataItemIQQueryTask also commits or rolls back its data item around those callbacks.
 * Objects are built first, then started, and only after that can a ProgressChanged handler be
 * attached.
 */
using System.ComponentModel;
using System.Threading;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Wraps one IQ request. The status members read from the session task once Start has run;
    /// before that they return defaults. ProgressChanged, however, needs asyncTask and fails before
    /// Start.
    /// </summary>
    public class IQQueryTask : IAsyncTask
    {
        /// <summary>
        /// Null until Start stores the session's task in it. Every status member checks it, and
        /// DataItemIQQueryTask.Cancel reads it to tell whether a request was ever sent.
        /// </summary>
        protected IAsyncTask asyncTask;

        private readonly IQPacket query;
        private readonly IQResponseEventHandler completed;
        private readonly SyncPageReadHandler pageCompleted;
        /// <summary>
        /// This is the sync handler, called once on the last page. It stays null when the task is
        /// built through DataIQQueryTask, which keeps its own item handler of a different type.
        /// </summary>
        private readonly SyncCompletedHandler completed2;
        protected object userState;
        /// <summary>
        /// Defaults to 100, and only the six-argument constructor changes it.
        /// </summary>
        internal int progressWeight = 100;

        /// <summary>
        /// This is the only constructor that takes a page handler. Every other constructor leaves
        /// pageCompleted null, and that null is passed to SendIQPacket as it is.
        /// </summary>
        public IQQueryTask(IQPacket query, IQResponseEventHandler completed, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed2, object userState, int progressWeight)
        {
            this.query = query;
            this.completed = completed;
            this.pageCompleted = pageCompleted;
            this.completed2 = completed2;
            this.userState = userState;
            this.progressWeight = progressWeight;
        }

        public IQQueryTask(IQPacket query, IQResponseEventHandler completed, SyncCompletedHandler completed2, object userState)
        {
            this.query = query;
            this.completed = completed;
            this.completed2 = completed2;
            this.userState = userState;
        }

        public IQQueryTask(IQPacket query, IQResponseEventHandler completed, object userState)
        {
            this.query = query;
            this.completed = completed;
            this.userState = userState;
        }

        /// <summary>
        /// Here the sync handler goes into completed2 and the IQ handler stays null, so OnCompleted
        /// only reports the last page.
        /// </summary>
        public IQQueryTask(IQPacket query, SyncCompletedHandler completed, object userState)
        {
            this.query = query;
            this.completed2 = completed;
            this.userState = userState;
        }

        #region IAsyncTask Members

        public object AsyncState
        {
            get
            {
                if (asyncTask != null)
                {
                    return asyncTask.AsyncState;
                }
                // Before Start, the state given to the constructor is returned directly.
                return userState;
            }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (asyncTask != null)
                {
                    return asyncTask.AsyncWaitHandle;
                }
                // Before Start there is nothing to wait on, so callers get null rather than a
                // handle.
                return null;
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                if (asyncTask != null)
                {
                    return asyncTask.CompletedSynchronously;
                }
                return false;
            }
        }

        public bool IsCompleted
        {
            get
            {
                if (asyncTask != null)
                {
                    return asyncTask.IsCompleted;
                }
                return false;
            }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add { asyncTask.ProgressChanged += value; }
            remove { asyncTask.ProgressChanged -= value; }
        }

        public IAsyncTask Start(Session session)
        {
            return Start(session, null);
        }

        /// <summary>
        /// A handler passed here replaces OnCompleted, so the completion callbacks and any commit
        /// or rollback in subclasses do not run.
        /// </summary>
        public virtual IAsyncTask Start(Session session, IQResponseEventHandler handler)
        {
            if (handler != null)
            {
                asyncTask = session.SendIQPacket(query, handler, pageCompleted, null, userState);
            }
            else
            {
                asyncTask = session.SendIQPacket(query, OnCompleted, pageCompleted, null, userState);
            }

            // The session's task is returned, not this wrapper, so a caller that keeps the result
            // bypasses any Cancel override in a subclass.
            return asyncTask;
        }

        protected internal virtual void OnCompleted(object sender, IQResponseEventArgs e)
        {
            if (completed != null)
            {
                completed(sender, e);
            }

            // Page responses go to the IQ handler each time, but the sync handler is called once,
            // on the last page.
            if (e.IsLastPage && completed2 != null)
            {
                // The user state from the constructor is attached to the sync result, not a value
                // taken from the response.
                completed2(sender, e.ToSyncCompletedEventArgs(userState));
            }
        }

        public virtual void Cancel()
        {
            if (asyncTask != null)
            {
                asyncTask.Cancel();
            }
        }

        public bool WaitDone()
        {
            // The value -1 equals Timeout.Infinite, so this overload waits with no limit.
            return WaitDone(-1);
        }

        public bool WaitDone(int millisecondsTimeout)
        {
            if (asyncTask != null)
            {
                return asyncTask.WaitDone(millisecondsTimeout);
            }
            // A task that was never started gives false, the same result as a timeout, so a caller
            // cannot tell the two cases apart.
            return false;
        }

        #endregion
    }

    /// <summary>
    /// Only the IQ handler is passed to the base class, so the base sync handler is null. The item
    /// handler here is a separate field that is called after the base callbacks.
    /// </summary>
    public class DataIQQueryTask : IQQueryTask
    {
        private readonly object syncObject;
        private readonly SyncItemAction action;
        private readonly SyncItemCompletedHandler completed2;

        public DataIQQueryTask(IQPacket query, IQResponseEventHandler completed, SyncItemCompletedHandler completed2, object userState, object syncObject, SyncItemAction action)
            : base(query, completed, userState)
        {
            this.completed2 = completed2;
            this.syncObject = syncObject;
            this.action = action;
        }

        protected internal override void OnCompleted(object sender, IQResponseEventArgs e)
        {
            // The base runs first, so the IQ handler always sees a page before the item handler
            // sees the last one.
            base.OnCompleted(sender, e);

            // The item handler gets the sync object and the action given at construction, whatever
            // the response state is.
            if (e.IsLastPage)
            {
                if (completed2 != null)
                {
                    completed2(sender, e.ToSyncItemCompletedEventArgs(userState, syncObject, action));
                }
            }
        }
    }

    /// <summary>
    /// Ties the request to a data item. A response commits the local change and any other result
    /// rolls it back.
    /// </summary>
    public class DataItemIQQueryTask : DataIQQueryTask
    {
        private readonly IDataItem dataItem;

        /// <summary>
        /// The action is fixed from ItemState when the task is built, so a later change to the
        /// item's state does not change the action that is reported.
        /// </summary>
        public DataItemIQQueryTask(IDataItem dataItem, IQPacket packet, SyncItemCompletedHandler completed, object userState)
            : base(packet, null, completed, userState, dataItem, ConvertToSyncItemAction(dataItem.ItemState))
        {
            this.dataItem = dataItem;
        }

        public DataItemIQQueryTask(IDataItem dataItem, IQPacket packet, IQResponseEventHandler completed1, SyncItemCompletedHandler completed2, object userState)
            : base(packet, completed1, completed2, userState, dataItem, ConvertToSyncItemAction(dataItem.ItemState))
        {
            this.dataItem = dataItem;
        }

        protected internal override void OnCompleted(object sender, IQResponseEventArgs e)
        {
            // Committing before the callbacks run lets them see the accepted state, and lets a
            // handler that set the state to response avoid the rollback.
            if (e.State == IQResponseType.response)
            {
                dataItem.AcceptChanges();
            }

            base.OnCompleted(sender, e);

            // The state is read again after the callbacks, because a handler may have changed it.
            if (e.State != IQResponseType.response)
            {
                dataItem.RejectChanges();
            }
        }

        public override void Cancel()
        {
            // The task is read before cancelling, so the null check below shows whether Start had
            // ever run.
            IAsyncTask task = asyncTask;
            base.Cancel();
            // If no request was ever started, nothing will complete, so the pending change is
            // rolled back here.
            if (task == null)
            {
                if (dataItem != null)
                {
                    dataItem.RejectChanges();
                }
            }
        }

        /// <summary>
        /// For example, Modified maps to Change. Any state not listed, such as Detached, maps to
        /// None.
        /// </summary>
        private static SyncItemAction ConvertToSyncItemAction(DataItemState itemState)
        {
            switch (itemState)
            {
                case DataItemState.Added:
                    return SyncItemAction.Add;

                case DataItemState.Deleted:
                    return SyncItemAction.Delete;

                case DataItemState.Modified:
                    return SyncItemAction.Change;
            }

            return SyncItemAction.None;
        }
    }
}
