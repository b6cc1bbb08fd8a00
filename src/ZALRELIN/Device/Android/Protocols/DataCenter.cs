/*
 * Queues file, stream and thumbnail transfers to and from an Android device and runs them one at a
 * time on background threads. TransferCoordinator owns two TransferChannel instances, one for
 * sending and one for receiving. Each channel holds a TransferQueue and a lazily started worker
 * thread that waits on an AutoResetEvent, then dequeues and runs items in FIFO order. The Add
 * methods build a TransferItem, hook the caller's completion handler and user state, and enqueue
 * it; enqueuing attaches the item to the coordinator so it can reach the device and command
 * session. TransferItem holds the state machine, raises state, progress and completion events, and
 * releases waiters when DoCompleted runs. A session disconnect, or disposing the coordinator,
 * fails every queued item and cancels the one in progress on both channels.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Collections;
using ZALRELIN.Device.Android.Protocols.Packets;

#endregion

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// The encapsulation transfer protol
    /// </summary>
    public class TransferCoordinator : IDisposable
    {
        /// <summary>
        /// Exposed to items through the internal Device property while they are attached to this
        /// coordinator.
        /// </summary>
        private AndroidDevice _Device;
        /// <summary>
        /// Taken from the device once at construction; Dispose sets it to null, after which
        /// CommandSession returns null.
        /// </summary>
        private Session      _Session;

        /// <summary>
        /// Outgoing channel; its queue is SendQueue, and AddSendTask, AddMediaFileTask,
        /// RemoveSendTask and CancelSendingItem all act on it.
        /// </summary>
        private TransferChannel      _TransferChannel;
        /// <summary>
        /// Incoming channel used by every AddReceive method and by CancelReceivingItem.
        /// </summary>
        private TransferChannel      _ReceiveChannel;

        internal TransferCoordinator(AndroidDevice device)
        {
            _Device = device;
            _Session = device.Session;

            _TransferChannel = new TransferChannel(this, "AndroidFileSendChannel");
            _ReceiveChannel  = new TransferChannel(this, "AndroidFileReceiveChannel");

            // Ties both channels to the session: when it reports a disconnect, queued items are
            // failed and the running ones cancelled.
            _Session.DisConnected += _Session_DisConnected;
        }

        internal AndroidDevice Device
        {
            get { return _Device; }
        }

        /// <summary>
        /// Gets the command session.
        /// </summary>
        /// <value>The command session.</value>
        public Session CommandSession
        {
            get { return _Session; }
        }

        /// <summary>
        /// Gets the send queue.
        /// </summary>
        /// <value>The send queue.</value>
        public TransferQueue SendQueue
        {
            get { return _TransferChannel.TransferQueue; }
        }

        /// <summary>
        /// Gets the receive queue.
        /// </summary>
        /// <value>The receive queue.</value>
        public TransferQueue ReceiveQueue
        {
            get { return _ReceiveChannel.TransferQueue; }
        }

        /// <summary>
        /// AbortTransfer fails the queued items first and cancels the running item last, so the
        /// worker cannot pick up a new item after the cancel.
        /// </summary>
        private void _Session_DisConnected(object sender, EventArgs e)
        {
            _TransferChannel.AbortTransfer();
            _ReceiveChannel.AbortTransfer();
        }

        #region .ctor, dispose

        /// <summary>
        /// Passes false, so a finalized coordinator never touches its channels; only an explicit
        /// Dispose aborts transfers.
        /// </summary>
        ~TransferCoordinator()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose the instances
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Aborting before disposing means queued items receive Completed with a Failed result;
        /// Dispose on its own would only clear and detach them without any callback.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _TransferChannel.AbortTransfer();
                _ReceiveChannel.AbortTransfer();

                _TransferChannel.Dispose();
                _ReceiveChannel.Dispose();

                _Session = null;
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Opens the file with shared read and hands the stream over as owned. Any exception, from
        /// opening the file or from queuing the item, is traced and turned into a null return, so
        /// callers must check for null rather than catch.
        /// </summary>
        public SendTransferItem AddSendTask(string sourcePath, string destPath, SyncCompletedHandler completed, object userState)
        {
            try
            {
                FileStream fileStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                return AddSendTask(fileStream, destPath, true, completed, userState);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.Flush();
                return null;
            }
        }

        /// <summary>
        /// ownedSourceStream is passed through unchanged to the item, which decides what ownership
        /// means for the stream.
        /// </summary>
        public SendTransferItem AddSendTask(Stream sourceStream, string destPath, bool ownedSourceStream, SyncCompletedHandler completed, object userState)
        {
            SendTransferItem item = new SendTransferItem(sourceStream, destPath, ownedSourceStream);
            return AddSendTask(item, completed, userState);
        }

        /// <summary>
        /// Uses the send channel like AddSendTask but returns the media item under its own type
        /// rather than the base type.
        /// </summary>
        public SendMediaTransferItem AddMediaFileTask(Stream sourceStream, string destPath, bool ownedSourceStream,
            SyncCompletedHandler completed, object userState)
        {
            SendMediaTransferItem item = new SendMediaTransferItem(sourceStream, destPath, ownedSourceStream);
            AddSendTask(item, completed, userState);
            return item;
        }

        /// <summary>
        /// The handler is attached before the item is enqueued, so even an item the worker finishes
        /// at once cannot complete unseen. Enqueuing attaches the item and wakes or starts the send
        /// thread; items run in the order they were added.
        /// </summary>
        public SendTransferItem AddSendTask(SendTransferItem transferItem, SyncCompletedHandler completed, object userState)
        {
            if (completed != null)
            {
                transferItem.Completed += completed;
            }
            transferItem.UserState = userState;

            _TransferChannel.StartTransferItem(transferItem);

            return transferItem;
        }

        /// <summary>
        /// A queued item is taken out and detached without its Completed event being raised. If it
        /// is instead the one running, it is only cancelled and reports true. Any other item, such
        /// as one already finished or one on the receive channel, gives false.
        /// </summary>
        public bool RemoveSendTask(TransferItem item)
        {
            //is transing ?
            bool ret = _TransferChannel.TransferQueue.Remove(item);
            if (ret)
            {
                return ret;
            }

            if (_TransferChannel.IsTransing(item))
            {
                item.Cancel();
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Receives into a local file path through ReceiveFileTransferItem and queues it on the
        /// receive channel.
        /// </summary>
        public ReceiveTransferItem AddReceiveFileTask(string sourcePath, string destPath, SyncCompletedHandler completed, object userState)
        {
            ReceiveFileTransferItem item = new ReceiveFileTransferItem(sourcePath, destPath);
            item.UserState = userState;
            
            if (completed != null)
            {
                item.Completed += completed;
            }

            _ReceiveChannel.StartTransferItem(item);

            return item;
        }

        /// <summary>
        /// Receives into the caller's stream; ownedDestStream is passed through to the item.
        /// </summary>
        public ReceiveTransferItem AddReceiveTask(string sourcePath, Stream destStream, bool ownedDestStream, SyncCompletedHandler completed, object userState)
        {
            ReceiveTransferItem item = new ReceiveTransferItem(sourcePath, destStream, ownedDestStream);
            item.UserState = userState;

            if (completed != null)
            {
                item.Completed += completed;
            }

            _ReceiveChannel.StartTransferItem(item);

            return item;
        }

        /// <summary>
        /// Requests a thumbnail identified by file id and path, at thumbSize and of thumbnailType,
        /// written into destStream.
        /// </summary>
        public ReceiveThumbnailItem AddReceiveThumbnailTask(int sourceFileId, Size thumbSize, string sourcePath,
            Stream destStream, bool ownedDestStream, ThumbnailType thumbnailType, SyncCompletedHandler completed, object userState)
        {
            ReceiveThumbnailItem item = new ReceiveThumbnailItem(sourceFileId, sourcePath, destStream, ownedDestStream, thumbnailType, thumbSize);
            item.UserState = userState;

            if (completed != null)
            {
                item.Completed += completed;
            }

            _ReceiveChannel.StartTransferItem(item);

            return item;
        }

        /// <summary>
        /// Affects only the item currently running on the send channel; queued items stay queued.
        /// Returns false when the channel is idle.
        /// </summary>
        public bool CancelSendingItem()
        {
            return _TransferChannel.CancelTransingItem();
        }

        public bool CancelReceivingItem()
        {
            return _ReceiveChannel.CancelTransingItem();
        }

        #endregion

        /// <summary>
        /// A queue for file sending task used by TransferCoordinator
        /// </summary>
        public class TransferQueue : ICollection, IEnumerable
        {
            /// <summary>
            /// Every item enqueued here is attached to this coordinator.
            /// </summary>
            private TransferCoordinator _TransferCoordinator;
            /// <summary>
            /// Remove replaces this Queue with a fresh one, so nothing outside this class may keep
            /// a reference to it.
            /// </summary>
            private Queue _InnerQueue;
            /// <summary>
            /// Captured from the first inner queue and kept after Remove swaps _InnerQueue, so
            /// every lock stays on one object. AbortTransfer also locks it from outside to make
            /// Count and Dequeue atomic.
            /// </summary>
            private object m_SyncRoot;
            public TransferQueue(TransferCoordinator transferCdr)
            {
                _TransferCoordinator = transferCdr;
                _InnerQueue = new Queue();
                m_SyncRoot = _InnerQueue.SyncRoot;
            }

            #region ICollection implement

            public int Count
            {
                get
                {
                    lock (m_SyncRoot)
                    {
                        return _InnerQueue.Count;
                    }
                }
            }

            /// <summary>
            /// Reported as synchronized because every member that reads or changes the queue locks
            /// m_SyncRoot.
            /// </summary>
            public bool IsSynchronized
            {
                get { return true; }
            }

            public object SyncRoot
            {
                get { return m_SyncRoot; }
            }
            #endregion

            /// <summary>
            /// Removes all objects from the Queue.
            /// </summary>
            public void Clear()
            {
                // The queue is copied before it is cleared so each removed item can be detached;
                // none of them raises Completed.
                lock (m_SyncRoot)
                {
                    Array items = _InnerQueue.ToArray();
                    _InnerQueue.Clear();
                    foreach (TransferItem item in items)
                    {
                        item.DetachFromCoordinator();
                    }
                }
            }

            /// <summary>
            /// Creates a shallow copy of the System.Collections.Queue.
            /// </summary>
            /// <returns> A shallow copy of the System.Collections.Queue.</returns>
            public object Clone()
            {
                // The copy is a plain Queue sharing the same items, not a TransferQueue, and
                // nothing in it is re-attached.
                lock (m_SyncRoot)
                {
                    return _InnerQueue.Clone();
                }
            }

            /// <summary>
            /// Removes an element from the System.Collections.Queue.
            /// </summary>
            /// <param name="obj">The item to remove from the System.Collections.Queue.</param>
            /// <returns>true if obj is found and removed; otherwise, false.</returns>
            public bool Remove(TransferItem obj)
            {
                // Queue has no remove, so the queue is rebuilt by draining it into a new one,
                // keeping the order and dropping every entry reference-equal to obj. Example: A,
                // B, A, C with A removed leaves B, C and returns true; A is detached once. The
                // cost is linear in the queue length.
                bool ret = false;
                lock (m_SyncRoot)
                {
                    Queue que = new Queue();
                    while (_InnerQueue.Count > 0)
                    {
                        object item = _InnerQueue.Dequeue();
                        if (item != obj)
                        {
                            que.Enqueue(item);
                        }
                        else
                        {
                            ret = true;
                        }
                    }

                    _InnerQueue = que;

                    if (ret)
                    {
                        obj.DetachFromCoordinator();
                    }
                }

                return ret;
            }

            /// <summary>
            /// Determines whether an element is in the System.Collections.Queue.
            /// </summary>
            /// <param name="obj">The System.Object to locate in the System.Collections.Queue. The value can be null.</param>
            /// <returns>true if obj is found in the System.Collections.Queue; otherwise, false.</returns>
            public bool Contains(TransferItem obj)
            {
                // Queue.Contains compares with Equals, whereas Remove compares references.
                lock (m_SyncRoot)
                {
                    return _InnerQueue.Contains(obj);
                }
            }

            /// <summary>
            /// Removes and returns the object at the beginning of the Queue.
            /// </summary>
            /// <returns>The object that is removed from the beginning of the Queue.</returns>
            public TransferItem Dequeue()
            {
                // Throws InvalidOperationException when empty, so callers check Count first;
                // AbortTransfer holds the lock across both calls.
                lock (m_SyncRoot)
                {
                    return (TransferItem)_InnerQueue.Dequeue();
                }
            }

            /// <summary>
            /// Adds an object to the end of the Queue.
            /// </summary>
            /// <param name="obj">The object to add to the Queue. The value can be null.</param>
            public void Enqueue(TransferItem obj)
            {
                // Attaching inside the lock means the worker, whose Dequeue takes the same lock,
                // can never run an item before AttachTo has finished.
                lock (m_SyncRoot)
                {
                    _InnerQueue.Enqueue(obj);
                    obj.AttachTo(_TransferCoordinator);
                }
            }

            public TransferItem Peek()
            {
                lock (m_SyncRoot)
                {
                    // Throws InvalidOperationException when the queue is empty.
                    return (TransferItem)_InnerQueue.Peek();
                }
            }

            /// <summary>
            /// Copies the Queue elements to an existing one-dimensional System.Array, starting at the specified array index.
            /// </summary>
            /// <param name="array">
            /// The one-dimensional System.Array that is the destination of the elements copied
            /// from System.Collections.Queue. The System.Array must have zero-based indexing.</param>
            /// <param name="index">The zero-based index in array at which copying begins.</param>
            public void CopyTo(Array array, int index)
            {
                lock (m_SyncRoot)
                {
                    _InnerQueue.CopyTo(array, index);
                }
            }

            /// <summary>
            /// The lock covers only creating the enumerator; iteration itself happens outside it.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                lock (m_SyncRoot)
                {
                    return _InnerQueue.GetEnumerator();
                }
            }
        }

        /// <summary>
        /// Runs one queue on one background thread. StartTransferItem enqueues and signals, and the
        /// thread drains the whole queue each time it wakes, then waits again.
        /// </summary>
        public class TransferChannel : IDisposable
        {
            /// <summary>
            /// Used as the worker thread's name.
            /// </summary>
            private string _ChannelName;
            private TransferCoordinator _TransferCoordinator;
            private TransferQueue       _TransferQueue;
            /// <summary>
            /// Created lazily by StartTransfer; the worker sets it to null when its loop exits, so
            /// the next item starts a new thread.
            /// </summary>
            private Thread              _Thread;
            /// <summary>
            /// Null until the first StartTransfer and set back to null in Dispose, which is why
            /// AbortTransfer and Dispose check for null.
            /// </summary>
            private AutoResetEvent      _Signal;
            /// <summary>
            /// Written only by the worker, and read from other threads by IsTransing and
            /// CancelTransingItem.
            /// </summary>
            private TransferItem        _TransingItem;

            /// <summary>
            /// Once Dispose sets it, the worker leaves both loops after the item it is running
            /// returns.
            /// </summary>
            private bool _ShouldStop;

            public TransferChannel(TransferCoordinator coord, string channelName)
            {
                _TransferCoordinator = coord;

                _ChannelName = channelName;

                _TransferQueue = new TransferQueue(coord);
            }

            public TransferQueue TransferQueue
            {
                get { return _TransferQueue; }
            }

            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// The queue is cleared first so the woken worker finds nothing to run. The stop flag
            /// is set before the signal, and Join waits for the running item to return before the
            /// event is closed. A live thread implies a signal, since StartTransfer creates the
            /// event before the thread.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                _TransferQueue.Clear();
                EventWaitHandle waitHandle = _Signal;
                if (_Thread != null)
                {
                    Thread th = _Thread;
                    _Thread = null;
                    _ShouldStop = true;
                    if (th.IsAlive)
                    {
                        //stop thread
                        waitHandle.Set();
                        th.Join();
                        waitHandle.Reset();
                    }
                }

                waitHandle = _Signal;
                if (waitHandle != null)
                {
                    _Signal = null;
                    waitHandle.Close();
                }
            }

            /// <summary>
            /// SyncRoot is held across Count and Dequeue so the worker cannot take an item in
            /// between. Each queued item is failed and completed here; Monitor locks are reentrant,
            /// so an item a Completed handler enqueues on this thread is failed by the same loop.
            /// The signal then wakes the worker to an empty queue, and the running item is
            /// cancelled.
            /// </summary>
            public void AbortTransfer()
            {
                lock (_TransferQueue.SyncRoot)
                {
                    while (_TransferQueue.Count > 0)
                    {
                        TransferItem item = _TransferQueue.Dequeue();
                        item.FailAndComplete();
                    }
                }

                EventWaitHandle handle = _Signal;
                if (handle != null)
                {
                    handle.Set();
                }

                CancelTransingItem();
            }

            /// <summary>
            /// Enqueue comes before the signal so the woken worker always finds the new item.
            /// </summary>
            public void StartTransferItem(TransferItem item)
            {
                _TransferQueue.Enqueue(item);

                StartTransfer();
            }

            /// <summary>
            /// A new background thread starts only when none exists or the last one has exited.
            /// Reset followed by Set leaves the auto-reset event signalled once; several calls
            /// before the worker waits merge into one wake, which is enough because the worker
            /// drains the whole queue.
            /// </summary>
            private void StartTransfer()
            {
                if (_Signal == null)
                    _Signal = new AutoResetEvent(false);

                if ((_Thread == null) || !_Thread.IsAlive)
                {
                    _Thread = new Thread(_Stack);
                    _Thread.Name = _ChannelName;
                    _Thread.IsBackground = true;
                    _Thread.Start();
                }

                _Signal.Reset();
                _Signal.Set();
            }

            /// <summary>
            /// The outer loop waits for a signal and the inner loop drains the queue. An exception
            /// from Run is traced, and an item not yet completed is failed so its Completed event
            /// still fires. _TransingItem is cleared in finally so cancel requests never reach an
            /// item that has finished.
            /// </summary>
            private void _Stack()
            {
                try
                {
                    while (!_ShouldStop && _Signal.WaitOne())
                    {
                        while (!_ShouldStop && _TransferQueue.Count > 0)
                        {
                            TransferItem item = _TransferQueue.Dequeue();
                            _TransingItem = item;

                            try
                            {
                                item.Run(null);
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine(string.Format("File Channel happend Exception {0}",
                                    e.Message));
                                if (!item.IsCompleted)
                                {
                                    item.FailAndComplete();
                                }
                            }
                            finally
                            {
                                _TransingItem = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("File Channel happend Exception {0}",
                        e.Message));
                }

                // Clearing the field lets StartTransfer see that no worker exists and start a new
                // one.
                _Thread = null;
            }

            /// <summary>
            /// Reference comparison with the running item; false whenever the channel is idle.
            /// </summary>
            public bool IsTransing(TransferItem item)
            {
                return item == _TransingItem;
            }

            public  bool CancelTransingItem()
            {
                // Copied to a local because the worker may clear the field at any moment.
                TransferItem item = _TransingItem;
                if (item != null)
                {
                    item.Cancel();
                    return true;
                }

                return false;
            }
        }
    }

    /// <summary>
    /// The base of transfer items
    /// </summary>
    public abstract class TransferItem : IDisposable, IAsyncTask, IAsyncResult
    {
        /// <summary>
        /// Handed to SyncCompletedEventArgs when the item completes.
        /// </summary>
        protected object          userState;
        /// <summary>
        /// Guards the lazy creation of _EventCompleted and the Set of it in OnCompleted.
        /// </summary>
        private   object           _LockObject;
        /// <summary>
        /// Created only when AsyncWaitHandle is first read.
        /// </summary>
        private   ManualResetEvent _EventCompleted;
        /// <summary>
        /// Set when the item is enqueued and cleared when it is removed or the queue is cleared;
        /// Device and CommandSession return null while it is unset.
        /// </summary>
        private   TransferCoordinator _TransferCoordinator;
        private   TransferState _State;
        /// <summary>
        /// Last percentage reported; DoCompleted uses it to decide whether a final 100 event is
        /// still owed.
        /// </summary>
        private   int           _ProgressValue;
        /// <summary>
        /// Set in OnCompleted before any handler runs.
        /// </summary>
        private   bool          _Completed;

        private   SyncCompletedHandler                  _Completed_Handler;
        private   ProgressChangedEventHandler           _ProgressChanged_Handler;
        private   TransferStateChangedEventHandler      _StateChanged_Handler;

        /// <summary>
        /// Arguments of the last Start call, reused by Restart.
        /// </summary>
        private   object _LastStartArgs;

        #region protected members for the task.
        /// <summary>
        /// errorCode and errorText are copied into the completion arguments; subclasses fill them
        /// during OnWork.
        /// </summary>
        protected   int         errorCode;
        protected   string      errorText;
        /// <summary>
        /// Auto-reset, so each completion releases a single WaitDone call; a later WaitDone has
        /// nothing to wake it and blocks until its timeout.
        /// </summary>
        private   AutoResetEvent _TaskDoneSignal;
        private object _Tag;

        #endregion

        public TransferItem()
        {
            _TaskDoneSignal = new AutoResetEvent(false);
            _LockObject = new object();
        }

        internal AndroidDevice Device
        {
            get
            {
                if (_TransferCoordinator != null)
                {
                    return _TransferCoordinator.Device;
                }

                return null;
            }
        }

        public Session CommandSession
        {
            get
            {
                if (_TransferCoordinator != null)
                {
                    return _TransferCoordinator.CommandSession;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the state of the item.
        /// </summary>
        public TransferState State
        {
            get { return _State; }
            // StateChanged fires only on a real change, on whatever thread set the new state.
            protected set
            {
                if (value != _State)
                {
                    TransferState oldState = _State;
                    _State = value;
                    OnStateChanged(new TransferStateChangedEventArgs(this, oldState, value));
                }
            }
        }
        public bool Cancelled
        {
            get
            {
                return _State == TransferState.Cancelled;
            }
        }

        /// <summary>
        /// User data about the item.
        /// </summary>
        public object UserState
        {
            get { return userState; }
            internal set { userState = value;}
        }

        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        /// <summary>
        /// Receives notification whenever the state of an item changes.
        /// </summary>
        public event TransferStateChangedEventHandler StateChanged
        {
            add
            {
                _StateChanged_Handler += value;
            }
            remove
            {
                _StateChanged_Handler -= value;
            }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                _ProgressChanged_Handler += value;
            }
            remove
            {
                _ProgressChanged_Handler -= value;
            }
        }


        public event SyncCompletedHandler Completed
        {
            add
            {
                _Completed_Handler += value;
            }
            remove
            {
                _Completed_Handler -= value;
            }
        }

        #region IAsyncResult implement
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // Double-checked creation. If the item completed before the handle existed, it is
                // created already set, so a late waiter does not block. _Completed is set before
                // OnCompleted takes the lock, so either OnCompleted finds the handle and sets it,
                // or this code sees the flag.
                if (_EventCompleted == null)
                {
                    //Performance pay attention
                    lock (_LockObject)
                    {
                        if (_EventCompleted == null)
                        {
                            _EventCompleted = new ManualResetEvent(false);
                            if (_Completed)
                            {
                                _EventCompleted.Set();
                            }
                        }
                    }
                }
                return _EventCompleted;
            }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCancelled
        {
            get { return _State == TransferState.Cancelled; }
        }

        public bool IsFailed
        {
            get { return _State == TransferState.Failed; }
        }

        public bool IsCompleted
        {
            get { return _Completed; }
        }

        public object AsyncState
        {
            // Always null; the caller's data is available through UserState instead.
            get { return null; }
        }
        #endregion

        #region dispose()

        ~TransferItem()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base class holds nothing to release. DoCompleted calls Dispose(true) after the
        /// completion handlers, so overrides free resources once the item has completed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            
        }

        #endregion

        #region Host/UnHost

        internal void AttachTo(TransferCoordinator transferCdr)
        {
            Host(transferCdr);
        }

        internal void DetachFromCoordinator()
        {
            UnHost();
        }

        #endregion

        /// <summary>
        /// Used for items that never ran or that threw. Failed leaves a cancelled item alone, so an
        /// item cancelled while queued and then aborted reports Cancelled rather than Failed.
        /// </summary>
        internal void FailAndComplete()
        {
            Failed();
            DoCompleted(null);
        }

        /// <summary>
        /// A cancelled item skips OnWork, but DoCompleted still runs so Completed is raised with a
        /// Cancelled result. The 0% event comes first; if a handler cancels there, OnWork still
        /// runs with State already Cancelled.
        /// </summary>
        internal void Run(object args)
        {
            if (!Cancelled)
            {
                OnProgressChanged(new CancelableProgressChangedEventArgs(0, this));
                OnWork(args);
            }

            DoCompleted(args);
        }

        /// <summary>
        /// Runs the item on the caller's thread, not on a channel. None runs Init and falls
        /// through; Waiting and Failed run; any other state is ignored. Example: a Failed item can
        /// be started again with new arguments.
        /// </summary>
        public virtual void Start(object args)
        {
            switch (_State)
            {
                case TransferState.None:
                    Init();
                    goto case TransferState.Waiting;
                case TransferState.Waiting:
                case TransferState.Failed:
                    _LastStartArgs = args;
                    Run(args);
                    break;
            }
        }

        /// <summary>
        /// Transing, Waiting and None become Finished. A Finished item left at, say, 60% gets a
        /// final 100 event, and a cancel requested in that event is ignored because Cancel leaves
        /// Finished unchanged. The state then maps to Success, Cancelled or Failed, Completed is
        /// raised, and Dispose(true) runs last.
        /// </summary>
        protected virtual void DoCompleted(object args)
        {
            if (State == TransferState.Transing || State == TransferState.Waiting || State == TransferState.None)
            {
                State = TransferState.Finished;
            }

            if (State == TransferState.Finished && _ProgressValue < 100)
            {
                OnProgressChanged(new CancelableProgressChangedEventArgs(100, this));
            }

            SyncResult result = SyncResult.Failed;
            switch (State)
            {
                case TransferState.Finished:
                    result = SyncResult.Success;
                    break;
                case TransferState.Cancelled:
                    result = SyncResult.Cancelled;
                    break;
            }

            SyncCompletedEventArgs e = new SyncCompletedEventArgs(userState, null, result,
                errorCode, errorText, null);
            e.SyncObject = this;

            this.OnCompleted(e);

            Dispose(true);
        }

        protected virtual void DoCompletedResponse()
        {
        }

        /// <summary>
        /// Virtual so subclasses can act when the item is queued; overrides must still set the
        /// coordinator for Device and CommandSession to work.
        /// </summary>
        protected virtual void Host(TransferCoordinator transferCdr)
        {
            _TransferCoordinator = transferCdr;
        }

        protected virtual void UnHost()
        {
            _TransferCoordinator = null;
        }

        protected virtual void Init()
        {
            
        }

        /// <summary>
        /// Reuses the arguments of the last Start, so it only takes effect in the states Start
        /// accepts, such as after a failure.
        /// </summary>
        public virtual void Restart()
        {
            Start(_LastStartArgs);
        }

        /// <summary>
        /// Finished, Failed and Cancelled are final here. Example: cancelling a Transing item sets
        /// Cancelled and raises StateChanged; cancelling a Finished one does nothing. The running
        /// work has to check Cancelled itself.
        /// </summary>
        public virtual void Cancel()
        {
            if (State != TransferState.Cancelled && State != TransferState.Finished
                && State != TransferState.Failed)
            {
                State = TransferState.Cancelled;
            }
        }

        /// <summary>
        /// Marks the item as failed unless it was cancelled.
        /// </summary>
        public void Failed()
        {
            // Cancelled takes precedence, so a cancelled item never becomes Failed.
            if (State != TransferState.Cancelled)
            {
                State = TransferState.Failed;
            }
        }

        #region Wait for completed

        /// <summary>
        /// True only when the state is Finished at the moment the wait ends.
        /// </summary>
        public bool WaitDone()
        {
            _TaskDoneSignal.WaitOne();

            return State == TransferState.Finished;
        }

        public bool WaitDone(Int32 millisecondsTimeout)
        {
            // The result reflects the state when the wait ends, whether by signal or by timeout.
            _TaskDoneSignal.WaitOne(millisecondsTimeout, false);

            return State == TransferState.Finished;
        }

        public bool WaitDone(TimeSpan timeout)
        {
            _TaskDoneSignal.WaitOne(timeout, false);

            return State == TransferState.Finished;
        }
        #endregion

        protected abstract void OnWork(object args);

        protected void AppendErrorText(string errorText)
        {
            // Appends without a separator; a null errorText is treated as empty by string
            // concatenation.
            this.errorText += errorText;
        }

        protected void ClearErrorText()
        {
            errorText = string.Empty;
        }


        #region EventHandler invoker
        /// <summary>
        /// Raises the StateChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStateChanged(TransferStateChangedEventArgs e)
        {
            TransferStateChangedEventHandler handler = _StateChanged_Handler;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raises the ProgressChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnProgressChanged(CancelableProgressChangedEventArgs e)
        {
            // Stored before the handlers run, so it still updates if a handler throws.
            _ProgressValue = e.ProgressPercentage;

            try
            {
                // An already cancelled item marks e.Cancel before any handler runs; a handler can
                // also set e.Cancel, and Cancel is then called after all handlers return. Handler
                // exceptions are traced and swallowed so the transfer continues.
                if (this.IsCancelled)
                {
                    //The transfer is cancelled so that the progress event is not neccessary.
                    e.Cancel = true;
                }

                ProgressChangedEventHandler handler = _ProgressChanged_Handler;
                if (handler != null)
                    handler(this, e);

                if (e.Cancel)
                {
                    Cancel();
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.Message);
            }
        }
     
        /// <summary>
        /// Raises the Completed event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            // Completed handlers run before the wait handles are set, so a thread released from
            // WaitDone or AsyncWaitHandle sees what the handlers did.
            _Completed = true;

            SyncCompletedHandler handler = _Completed_Handler;
            if (handler != null)
                handler(this, e);

            lock (_LockObject)
            {
                if (_EventCompleted != null)
                {
                    _EventCompleted.Set();
                }
            }

            _TaskDoneSignal.Set();
        }
        #endregion
    }
}
