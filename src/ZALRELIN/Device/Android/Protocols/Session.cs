/*
 * Keeps one TCP connection to a device that carries a single long-lived XML stream: a session
 * start tag opens it, each child element is a packet, and the matching end tag closes it. Connect
 * starts three background threads. A reader parses the stream into XmlElements and queues them. A
 * dispatcher drains that queue and routes each packet by id to a pending response handler, then to
 * the PacketDispatcher and ReceivePacket subscribers. A writer drains the send queue, or writes a
 * heartbeat when idle in a session. Request items register themselves in the response table as
 * they are written, so later replies find them by id, and a complete disconnect fails the entries
 * still pending.
 */
namespace ZALRELIN.Device.Android.Protocols
{
	using System;
	using System.Net.Sockets;
	
	using System.IO;
	using System.Text;
	using System.Threading;
	using System.ComponentModel;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.Remoting.Messaging;
	using System.Xml;

    using ZALRELIN.Device.Android.Protocols.Packets;
	using ZALRELIN.Configuration;
	using ZALRELIN.Device.Android;

	/// <summary>
	/// Holds the socket, the three worker threads and the queues between them. The inSession,
	/// lastpid, ipEP, hostname, port, synchronizingObject, SessionNodeName, GenID, ReplaceBindPort
	/// and On* members it uses are inherited from SessionBase. Disposing clears both queues and
	/// runs a full disconnect.
	/// </summary>
	public class Session : SessionBase, IDisposable
	{
        /// <summary>
        /// Name of the session-tag attribute that ReadSession treats as a request to reconnect on
        /// another port.
        /// </summary>
        private const string PortAttributeName = "port";
		/// <summary>
		/// The live connection, or null. CloseConnection clears it before joining the threads,
		/// because each thread loop runs only while IsConnected, and IsConnected reads this field.
		/// </summary>
		private TcpClient client;
        /// <summary>
        /// Milliseconds. Connect copies it to each new TcpClient, and the setter also updates a
        /// live client.
        /// </summary>
        private int sendTimeout;
        /// <summary>
        /// Each worker runs while IsConnected holds: the reader parses incoming XML, the writer
        /// drains sendQueue, and the dispatcher drains receiveQueue.
        /// </summary>
        private Thread readThread;
        private Thread writeThread;
        private Thread dispatchThread;
        /// <summary>
        /// Wakes the writer when Send queues an item or a close begins; without a signal the writer
        /// wakes only after heartBeatInterval.
        /// </summary>
        private AutoResetEvent sendSignal;
        /// <summary>
        /// Set after each item is written and by CloseConnection. WaitSendDone blocks on it, so a
        /// close also releases a waiter.
        /// </summary>
        private AutoResetEvent sendDoneEvent;
        /// <summary>
        /// Set by the reader on the first element and on the session end, by the dispatcher after
        /// each node with an id, and by Connect and CloseConnection. The writer waits up to 20
        /// seconds on it before each item.
        /// </summary>
        private AutoResetEvent receiveEvent;
        /// <summary>
        /// Wakes the dispatcher after OnReceivePacket queues a node. A complete close also sets it,
        /// so the dispatcher can see the disconnect and exit.
        /// </summary>
        private AutoResetEvent dispatchEvent;
        /// <summary>
        /// Released when the session start tag arrives, by CancelConnect, or by a complete close.
        /// WaitSessionStart blocks on it, and OpenSession resets it before sending.
        /// </summary>
        private AutoResetEvent sessionStartEvent;
        private SendQueue sendQueue;
        private ReceiveQueue receiveQueue;
        /// <summary>
        /// Pending request handlers keyed by packet id, guarded by their SyncRoot where Session
        /// locks it.
        /// </summary>
        private ResponseTable responses;
        private PacketDispatcher packetDispatcher;
        /// <summary>
        /// Result of the last Connect. Unlike IsConnected, it stays true after the socket drops
        /// until CloseConnection runs. That lets cleanup still happen and raises OnDisconnect at
        /// most once per connection.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Environment.TickCount when ReadSession last read a node; nodes read inside ReadPacket do
        /// not update it.
        /// </summary>
        private int lastReceiveTick;
        /// <summary>
        /// Milliseconds the writer waits for work before sending a heartbeat. With 30000, a session
        /// with no traffic gets one heartbeat about every 30 seconds.
        /// </summary>
        private int heartBeatInterval = 30000;

        /// <summary>
        /// Backing delegates for the events below, replaced with compare-and-swap rather than a
        /// lock.
        /// </summary>
        private ReceiveNodeHandler receivePacketHandler;
        private EventHandler heartCheckHandler;

        /// <summary>
        /// Holds the handler for one outstanding request id and feeds it replies in arrival order
        /// on a thread-pool worker. The worker stays alive between replies, so a multi-page reply
        /// is handled by one worker until the handler reports it is done or three minutes pass with
        /// no new reply.
        /// </summary>
        private class PendingResponse {
            private Session session;
            private string id;
            private IPacketResponseHandler handler;
            /// <summary>
            /// Synchronized because Process adds from the dispatcher thread while the worker
            /// removes.
            /// </summary>
            private Queue nodes;
            /// <summary>
            /// Non-null while a worker is running; Process uses that to choose between waking the
            /// worker and starting one.
            /// </summary>
            private AutoResetEvent waitEvent;
            
            public PendingResponse(Session session, string id, IPacketResponseHandler handler) {
                this.session = session;
                this.id = id;
                this.handler = handler;
                nodes = Queue.Synchronized(new Queue());
            }

            public bool IsCancelled {
                get { 
                    return handler.IsCancelled; 
                }
            }

            public string Id {
                get {
                    return id;
                }
            }

            /// <summary>
            /// Wakes and closes any waiting worker, then disposes the handler. For the send items
            /// in this file that means Cancel, which does nothing once the item has completed.
            /// </summary>
            public void Dispose() {
                ReleaseWaitEvent();
                handler.Dispose();
            }

            /// <summary>
            /// Set comes before Close, so a worker blocked in WaitOne returns instead of waiting
            /// out its timeout. Clearing the field makes the next Process start a fresh worker.
            /// </summary>
            private void ReleaseWaitEvent() {
                lock (this) {
                    EventWaitHandle ev = waitEvent;
                    if (ev != null) {
                        ev.Set();
                        ev.Close();
                        waitEvent = null;
                    }
                }
            }

            /// <summary>
            /// Runs on the dispatcher thread. The node is queued before the lock is taken, so a
            /// worker that is between loop checks still finds it when it wakes.
            /// </summary>
            public void Process(XmlElement node) {
                nodes.Enqueue(node);
                lock (this) {
                    EventWaitHandle ev = waitEvent;
                    if (ev != null) {
                        ev.Set();
                    }
                    else {
                        ThreadPool.QueueUserWorkItem(ProcessNodes);
                    }
                }
            }

            /// <summary>
            /// Creates the wait event under the lock, so replies that arrive meanwhile signal this
            /// worker rather than queue another. Example with three pages: page 1 starts the
            /// worker, the handler returns false and the worker waits; page 2 wakes it; page 3
            /// makes the handler return true, so the entry is removed from the table and disposed.
            /// </summary>
            private void ProcessNodes(object state) {
                WaitHandle ev = null;
                lock (this) {
                    ev = waitEvent;
                    if (ev == null) {
                        waitEvent = new AutoResetEvent(false);
                        ev = waitEvent;
                    }
                }
                try {
                    while (nodes.Count > 0) {
                        XmlElement Node = (XmlElement)nodes.Dequeue();
                        // A true result means no more replies are expected for this id.
                        if (handler.OnResponse(this, Node)) {
                            lock(session.responses.SyncRoot) {
                                session.responses.Remove(id);
                            }
                            Dispose();
                            break;
                        }
                        if (nodes.Count == 0) {
                            // Waits up to 180000 ms (three minutes) for another reply. On timeout
                            // the queue is still empty, so the loop ends and finally releases the
                            // event; a later reply then starts a new worker.
                            ev.WaitOne(180000, false);
                        }
                    }
                }
                catch(Exception ex) {
                    // A handler exception ends this worker but leaves the entry in the table.
                    Trace.WriteLine(ex.Message);
                }
                finally {
                    ReleaseWaitEvent();
                }
            }

            /// <summary>
            /// Calls the handler directly on the caller's thread, skipping the queue and the
            /// worker. FailPendingResponses uses it to deliver a null node.
            /// </summary>
            public bool OnResponse(object sender, XmlElement Node) {
                return handler.OnResponse(this, Node);
            }
        }

        /// <summary>
        /// Dictionary from packet id to its pending entry. SyncRoot exposes the collection's
        /// ICollection.SyncRoot, so the methods that lock it share one object.
        /// </summary>
        private class ResponseTable : Dictionary<string, PendingResponse>
        {
            public ResponseTable() : base(){
            }

            public object SyncRoot {
                get { return ((ICollection)this).SyncRoot; }
            }
        }

        /// <summary>
        /// A Queue of XmlElements in which each operation holds the same lock, so the reader and
        /// dispatcher threads can share it.
        /// </summary>
        public class ReceiveQueue : ICollection, IEnumerable
        {
            private Queue queue;
            private object syncRoot;


            public ReceiveQueue() {
                queue = new Queue();
                // Captured once, so the lock object stays the same after Remove swaps in a new
                // inner queue.
                syncRoot = queue.SyncRoot;
            }

            public int Count {
                get {
                    lock (syncRoot) {
                        return queue.Count;
                    }
                }
            }

            public bool IsSynchronized {
                get {
                    return true;
                }
            }

            public object SyncRoot {
                get {
                    return syncRoot;
                }
            }

            public void Clear() {
                lock(syncRoot) {
                    queue.Clear();
                }
            }

            public object Clone() {
                lock(syncRoot) {
                    return queue.Clone();
                }
            }

            /// <summary>
            /// Rebuilds the queue without every element that is reference-equal to obj, keeping the
            /// order of the rest. For [a, b, a], removing a leaves [b] and returns true.
            /// </summary>
            public bool Remove(XmlElement obj) {
                bool result = false;
                lock(syncRoot) {
                    Queue q = new Queue();
                    while (queue.Count > 0) {
                        object item = queue.Dequeue();
                        if (item != (object)obj) {
                            q.Enqueue(item);
                        }
                        else {
                            result = true;
                        }
                    }
                    queue = q;
                }
                return result;
            }

            public bool Contains(XmlElement obj) {
                lock(syncRoot) {
                    return queue.Contains(obj);
                }
            }

            /// <summary>
            /// Throws InvalidOperationException when empty, as Queue does, so callers check Count
            /// first.
            /// </summary>
            public XmlElement Dequeue() {
                lock(syncRoot) {
                    return (XmlElement)queue.Dequeue();
                }
            }

            public void Enqueue(XmlElement obj) {
                lock(syncRoot) {
                    queue.Enqueue(obj);
                }
            }

            public XmlElement Peek() {
                lock(syncRoot) {
                    return (XmlElement)queue.Peek();
                }
            }

            public void CopyTo(Array array, int index) {
                lock(syncRoot) {
                    queue.CopyTo(array, index);
                }
            }

            /// <summary>
            /// The lock covers only creating the enumerator, not the iteration that follows.
            /// </summary>
            public IEnumerator GetEnumerator() {
                lock(syncRoot) {
                    return queue.GetEnumerator();
                }
            }
        }

        /// <summary>
        /// The same locking wrapper for SendItems. Send adds from caller threads, the writer takes
        /// items out, and RemoveSendItem lets Cancel pull one before it is written.
        /// </summary>
        public class SendQueue : ICollection, IEnumerable
        {
            private Queue queue;
            private object syncRoot;

            public SendQueue() {
                queue = new Queue();
                syncRoot = queue.SyncRoot;
            }

            public int Count {
                get {
                    lock (syncRoot) {
                        return queue.Count;
                    }
                }
            }

            public bool IsSynchronized {
                get {
                    return true;
                }
            }

            public object SyncRoot {
                get {
                    return syncRoot;
                }
            }

            public void Clear() {
                lock(syncRoot) {
                    queue.Clear();
                }
            }

            public object Clone() {
                lock(syncRoot) {
                    return queue.Clone();
                }
            }

            /// <summary>
            /// Matches by reference and removes every occurrence; returns false if the writer has
            /// already dequeued the item.
            /// </summary>
            public bool Remove(SendItem obj) {
                bool result = false;
                lock(syncRoot) {
                    Queue q = new Queue();
                    while (queue.Count > 0) {
                        object item = queue.Dequeue();
                        if (item != (object)obj) {
                            q.Enqueue(item);
                        }
                        else {
                            result = true;
                        }
                    }
                    queue = q;
                }
                return result;
            }

            public bool Contains(SendItem obj) {
                lock(syncRoot) {
                    return queue.Contains(obj);
                }
            }

            public SendItem Dequeue() {
                lock(syncRoot) {
                    return (SendItem)queue.Dequeue();
                }
            }

            public void Enqueue(SendItem obj) {
                lock(syncRoot) {
                    queue.Enqueue(obj);
                }
            }

            public SendItem Peek() {
                lock(syncRoot) {
                    return (SendItem)queue.Peek();
                }
            }

            public void CopyTo(Array array, int index) {
                lock(syncRoot) {
                    queue.CopyTo(array, index);
                }
            }

            public IEnumerator GetEnumerator() {
                lock(syncRoot) {
                    return queue.GetEnumerator();
                }
            }
        }

        /// <summary>
        /// Creates the queues and unsignalled events; no socket or threads exist until Connect.
        /// </summary>
        public Session() {
            responses = new ResponseTable();
            packetDispatcher = new PacketDispatcher();
            sendQueue = new SendQueue();
            receiveQueue = new ReceiveQueue();
            sendSignal = new AutoResetEvent(false);
            sendDoneEvent = new AutoResetEvent(false);
            sessionStartEvent = new AutoResetEvent(false);
            receiveEvent = new AutoResetEvent(false);
            dispatchEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// True when a node arrived within the last 5000 ms. Subtracting tick counts keeps working
        /// across the TickCount wrap: last = int.MaxValue - 1000 and now = int.MinValue + 2000 give
        /// 3001.
        /// </summary>
        public bool IsReceiving {
            get {
                int now = Environment.TickCount;
                return now - lastReceiveTick < 5000; 
            }
        }

        /// <summary>
        /// TcpClient.Connected reports the state as of the last socket operation rather than
        /// probing the peer.
        /// </summary>
        public bool IsConnected {
            get {
                return client != null && client.Connected;
            }
        }

        public int SendTimeout {
            get {
                return sendTimeout;
            }
            set {
                sendTimeout = value;
                if (client != null) {
                    client.SendTimeout = value;
                }
            }
        }

        /// <summary>
        /// The writer reads this at each wait, so a change takes effect from its next wait.
        /// </summary>
        public int HeartBeatInterval {
            get {
                return heartBeatInterval;
            }
            set {
                heartBeatInterval = value;
            }
        }

        public PacketDispatcher PacketDispatcher {
            get {
                return packetDispatcher;
            }
        }

        public event ReceiveNodeHandler ReceivePacket {
            // Retries until no other thread has replaced the delegate between the read and the
            // swap, so concurrent subscriptions are not lost.
            add {
                ReceiveNodeHandler original;
                ReceiveNodeHandler newvalue;
                do {
                    original = receivePacketHandler;
                    newvalue = (ReceiveNodeHandler)Delegate.Combine(original, value);
                } while (original != Interlocked.CompareExchange<ReceiveNodeHandler>(ref receivePacketHandler, newvalue, original));
            }

            remove {
                ReceiveNodeHandler original;
                ReceiveNodeHandler newvalue;
                do {
                    original = receivePacketHandler;
                    newvalue = (ReceiveNodeHandler)Delegate.Remove(original, value);
                } while (original != Interlocked.CompareExchange<ReceiveNodeHandler>(ref receivePacketHandler, newvalue, original));
            }
        }

        public event EventHandler HeartCheck {
            add {
                EventHandler original;
                EventHandler newvalue;
                do {
                    original = heartCheckHandler;
                    newvalue = (EventHandler)Delegate.Combine(original, value);
                } while (original != Interlocked.CompareExchange<EventHandler>(ref heartCheckHandler, newvalue, original));
            }

            remove {
                EventHandler original;
                EventHandler newvalue;
                do {
                    original = heartCheckHandler;
                    newvalue = (EventHandler)Delegate.Remove(original, value);
                } while (original != Interlocked.CompareExchange<EventHandler>(ref heartCheckHandler, newvalue, original));
            }
        }

        /// <summary>
        /// With disposing false, only the base class runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                sendQueue.Clear();
                receiveQueue.Clear();
                DisConnect();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Writes the session start tag with the connect mode, command port and product name, and
		/// waits until it has been written. The result is inSession at that moment. It stays false
		/// until the reader sees the device's own start tag, so callers follow with
		/// WaitSessionStart.
		/// </summary>
		public bool StartSession(DeviceConnectionMode connectMode, int cmdPort)
		{
            string product = ZALRELIN.Common.MyApp.ProductName;
            string text = string.Format("<{0} connectmode=\"{1}\" port=\"{2}\" product=\"{3}\">",
                new object[] {
                    SessionNodeName,
                    connectMode == DeviceConnectionMode.USB ? "Usb" : "Ethernet", // the wire's names of the two modes
                    cmdPort,
                    product
                });
            return this.OpenSession(text, true);
		}

		/// <summary>
		/// Sends a bare start tag. ReadSession uses it after reconnecting to the port the device
		/// asked for.
		/// </summary>
		private bool StartDefaultSession(bool waitDone)
		{
			string text = string.Format("<{0}>", SessionNodeName);
			return this.OpenSession(text, waitDone);
		}

		/// <summary>
		/// Releases a WaitSessionStart caller early; it then returns inSession, which is still
		/// false.
		/// </summary>
		public void CancelConnect()
		{
			if (this.sessionStartEvent != null)
			{
				this.sessionStartEvent.Set();
			}
		}

		/// <summary>
		/// Returns true at once when already connected and in a session. Otherwise it connects if
		/// needed and writes startTag, then returns inSession. Any exception is swallowed and gives
		/// the same result.
		/// </summary>
		private bool OpenSession(string startTag, bool waitDone)
		{
            if (IsConnected)
			{
                if(this.inSession)
				{
					return true;
				}
			}

			try
			{
                this.inSession = false;
                // Entries from an earlier session are dropped without being notified; only a
                // disconnect notifies them.
                this.responses.Clear();
                if (Connect())
				{
					// Reset before sending, so a signal left by an earlier CancelConnect or close
					// cannot release WaitSessionStart before the device answers.
					bool flag = this.sessionStartEvent.Reset();

					if (!SendLine(startTag, waitDone))
					{
						return false;
					}
					this.lastpid = 0;
				}
			}
			catch
			{
				return this.inSession;
			}
			return this.inSession;
		}

		public void KillSession()
		{
            this.CloseSession(false);
		}

		/// <summary>
		/// Writes the session end tag if a session is active or force is set. The send queue is
		/// emptied first so the end tag is the next thing written, and the dropped items are not
		/// written.
		/// </summary>
		private void CloseSession(bool force)
		{
            if (IsConnected)
			{
				bool flag = this.inSession;
				if (flag || force)
				{
                    this.inSession = false;
                    this.sendQueue.Clear();
					
                    bool flag2 = this.SendLine(string.Format("</{0}>", SessionNodeName), true);
                    // The 100 ms pause applies only when a live session is ended without force.
                    if(flag && !force) {
                        Thread.Sleep(100);
                    }
				}
			}
		}

		/// <summary>
		/// Waits up to msec ms, returning early on session start, CancelConnect or a complete
		/// close. If not connected, or already in a session, it returns at once.
		/// </summary>
		public bool WaitSessionStart(int msec)
		{
			if (this.IsConnected && !this.inSession && this.sessionStartEvent != null)
			{
				this.sessionStartEvent.WaitOne(msec, false);
			}
			return this.inSession;
		}

		protected override void OnBeginSession(EventArgs args)
		{
			// Set before the base raises its event, so waiters are released before subscriber code
			// runs.
			bool flag = this.sessionStartEvent.Set();
			base.OnBeginSession(args);
		}

		/// <summary>
		/// Tears down the connection in an order that lets each thread see the disconnect. With
		/// complete false, used when the reader itself handles a port redirect, the dispatcher
		/// thread and its queue are kept, the reader is not joined and OnDisconnect is not raised.
		/// </summary>
		private void CloseConnection(bool complete, EventArgs args)
		{
            if (this.IsConnected || this.connected)
			{
				this.inSession = false;
				this.sendQueue.Clear();

				if (complete && this.sessionStartEvent != null)
				{
					this.sessionStartEvent.Set();
				}
				// Releases the writer if it is inside its 20-second wait on this event.
				bool flag = this.receiveEvent.Set();

				TcpClient tcpClient = this.client;
				if (tcpClient != null)
				{
					try
					{
                        if (tcpClient.Connected)
						{
							// Socket.Close(1000) allows up to one second for queued outgoing data
							// before closing.
							tcpClient.Client.Close(1000);
						}
					}
                    catch(Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message);
                    }
					// Cleared at once, as a send that returns after the close marks the socket
					// connected again, and the writer's loop would then never end.
					this.client = null;
				}
				// Wakes a WaitSendDone caller; with client cleared, its loop sees the disconnect
				// and returns.
				bool flag2 = this.sendDoneEvent.Set();
				
				Thread thread = this.writeThread;
				if (thread != null)
				{
					// The field is cleared before the join so the next Connect starts a fresh
					// writer. The join is skipped on the writer's own thread, which reaches here
					// through SendHeartBeat or a failed write, because a thread joining itself
					// would never return.
					this.writeThread = null;
					bool flag3 = this.sendSignal.Set();
					
					if (thread.IsAlive)
					{
						if (thread.IsAlive)
						{
							if (Thread.CurrentThread.ManagedThreadId != thread.ManagedThreadId)
							{
								thread.Join();
							}
						}
					}
				}

				thread = this.readThread;
				if (thread != null)
				{
					this.readThread = null;
					// The reader is joined only on a complete close; a redirect runs this code on
					// the reader thread itself.
					if (complete && thread.IsAlive)
					{
						if (Thread.CurrentThread.ManagedThreadId != thread.ManagedThreadId)
						{
							thread.Join();
						}
					}
				}
				
                thread = this.dispatchThread;
				if (thread != null)
				{
					// The queue is cleared before the dispatcher is woken, so it finds nothing
					// left to deliver and, with client null, leaves its loop.
					if (complete)
					{
                        this.dispatchThread = null;
                        this.receiveQueue.Clear();

                        bool flag4 = this.dispatchEvent.Set();
						if (thread.IsAlive)
						{
							if (Thread.CurrentThread.ManagedThreadId != thread.ManagedThreadId)
							{
								thread.Join();
							}
						}
					}
				}

                if (tcpClient != null) {
                    this.client = null;
                    tcpClient.Close();
                    tcpClient = null;
                }

                // connected is cleared before OnDisconnect, so a handler that calls DisConnect
                // again fails the outer check and does nothing.
                if(this.connected) {
                    this.connected = false;
                    if (complete) {
                        this.OnDisconnect(args);
                    }
                }
			}
		}
		
		public void DisConnect()
		{
            this.CloseConnection(true, EventArgs.Empty);
		}

		/// <summary>
		/// Does nothing when the client is already connected. Otherwise it dials ipEP if set, else
		/// hostname and port when both are set; with neither, nothing connects and it returns
		/// false. A connect exception raises OnError and a full DisConnect of any earlier state.
		/// </summary>
		public bool Connect()
		{
			if (this.client == null || !this.client.Connected)
			{
				TcpClient tcpClient = new TcpClient();
				tcpClient.SendTimeout = this.sendTimeout;
				try
				{
					if (this.ipEP != null)
					{
						tcpClient.Connect(ipEP);
					}
					else
					{
						if(!string.IsNullOrEmpty(this.hostname) && this.port != 0)
						{
							tcpClient.Connect(this.hostname, this.port);
						}
					}
				}
				catch (Exception error)
				{
                    OnError(new System.IO.ErrorEventArgs(error));
                    DisConnect();
				}

				if (tcpClient.Connected)
				{
					this.client = tcpClient;
					
					// The dispatcher is created only when none exists, so one kept by a redirect
					// close carries on with its queue.
					if (this.dispatchThread == null)
					{
						this.dispatchThread = new Thread(new ThreadStart(this.DispatchThreadProc));
						this.dispatchThread.IsBackground = true;
						this.dispatchThread.Start();
                        this.dispatchEvent.Reset();
					}

                    if (this.readThread == null)
					{
						this.readThread = new Thread(new ThreadStart(this.ReadThreadProc));
						this.readThread.IsBackground = true;
						this.readThread.Start();
					}

					// Pre-signals receiveEvent so the writer's first wait returns at once.
					this.receiveEvent.Set();

					// Clears signals left by the previous close, so the new writer and
					// WaitSendDone callers do not wake without cause.
					this.sendSignal.Reset();
					this.sendDoneEvent.Reset();

					// A new writer is started on each successful connect; CloseConnection has
					// already cleared and joined the previous one.
					this.writeThread = new Thread(new ThreadStart(this.WriteThreadProc));
					this.writeThread.IsBackground = true;
					this.writeThread.Start();

				}
                else
				{
					tcpClient.Close();
				}
			}
            this.connected = IsConnected;
            return this.connected;
		}

		/// <summary>
		/// Pending requests are failed before the base tells subscribers about the disconnect.
		/// </summary>
		protected override void OnDisconnect(EventArgs e)
		{
			this.FailPendingResponses();
			base.OnDisconnect(e);
		}

		/// <summary>
		/// Calls each handler with a null node on this thread while holding the table lock, then
		/// empties the table. The IQ and message items turn a null node into an error result and
		/// complete. Cancel goes through TryRemoveResponse, which does not wait for this lock.
		/// </summary>
		private void FailPendingResponses()
		{
            lock (this.responses.SyncRoot)
			{
                foreach (KeyValuePair<string, PendingResponse> current in this.responses)
				{
					current.Value.OnResponse(this, null);
				}
                this.responses.Clear();
			}
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException for an id already present. This runs on the
		/// writer inside a send, where that exception is reported and the connection is dropped.
		/// </summary>
		internal void AddResponse(string id, IPacketResponseHandler handler)
		{
            lock (this.responses.SyncRoot)
			{
                this.responses.Add(id, new PendingResponse(this, id, handler));
			}
		}

		/// <summary>
		/// Removes and disposes the entry; an unknown id is ignored.
		/// </summary>
		internal void RemoveResponse(string id)
		{
            lock (this.responses.SyncRoot)
			{
                if (this.responses.ContainsKey(id))
				{
                    PendingResponse current = this.responses[id];
                    bool flag = this.responses.Remove(id);
					current.Dispose();
				}
			}
		}

		/// <summary>
		/// Like RemoveResponse, but gives up when the lock is held elsewhere; false means either
		/// the lock was busy or the id was absent.
		/// </summary>
		internal bool TryRemoveResponse(string id)
		{
			bool result = false;
            if (Monitor.TryEnter(this.responses.SyncRoot))
			{
				try
				{
					if (this.responses.ContainsKey(id))
					{
						PendingResponse current = this.responses[id];
                        bool flag = this.responses.Remove(id);
						current.Dispose();
						result = true;
					}
				}
				finally
				{
                    Monitor.Exit(this.responses.SyncRoot);
				}
			}
			return result;
		}

        /// <summary>
        /// Looks up the target before pruning cancelled entries, so a target cancelled meanwhile
        /// still receives this node. Process runs after the lock is released, so handler work does
        /// not hold the table. Example: with table {a cancelled, b}, a node with id b removes a and
        /// passes the node to b.
        /// </summary>
        private void DispatchResponse(string id, XmlElement node) {
			PendingResponse current = null;
            lock (this.responses.SyncRoot)
			{
                bool flag = this.responses.TryGetValue(id, out current);
                PendingResponse[] array = new PendingResponse[this.responses.Count];
                this.responses.Values.CopyTo(array, 0);
				for (int i = 0; i < array.Length; i++)
				{
                    PendingResponse pending = array[i];
					if (pending.IsCancelled)
					{
                        this.responses.Remove(pending.Id);
					}
				}
			}
            if (current != null) {
                current.Process(node);
			}
		}

        /// <summary>
        /// Copies each attribute by its qualified name and value, leaving the reader on the last
        /// attribute; the next Read moves to the element's content.
        /// </summary>
        private void CopyAttributes(XmlNode node, XmlTextReader reader) {
			while (reader.MoveToNextAttribute())
			{
                XmlAttribute xmlAttribute = node.OwnerDocument.CreateAttribute(reader.Name);
				xmlAttribute.Value = reader.Value;
				node.Attributes.Append(xmlAttribute);
			}
		}

        /// <summary>
        /// Called with the reader on a packet's start tag inside the session element. It rebuilds
        /// the packet as a standalone element tree, counting open elements in num, and hands the
        /// root to OnReceivePacket when the count returns to zero. Example for
        /// &lt;iq&gt;&lt;query/&gt;&lt;/iq&gt;: iq opens (num 1), the empty query is only appended,
        /// and the iq end tag brings num to 0 and delivers iq.
        /// </summary>
        private void ReadPacket(XmlTextReader reader) {
            XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, no external entities or DTDs are fetched.
			xmlDocument.XmlResolver = null;
            XmlNode xmlNode = xmlDocument;
			
			try
			{
				int num = 0;
                while (IsConnected)
				{
					XmlNodeType nodeType = reader.NodeType;
					switch (nodeType)
					{
						case XmlNodeType.Element:
						{
							bool isEmptyElement = reader.IsEmptyElement;
							XmlElement xmlElement = xmlDocument.CreateElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
							XmlNode node = xmlNode.AppendChild(xmlElement);
							if (reader.AttributeCount > 0)
							{
								this.CopyAttributes(xmlElement, reader);
							}
							if (isEmptyElement)
							{
								// An empty element at the top level, such as <iq id="1"/>, is a
								// complete packet by itself; an empty nested one is only appended.
								if (num == 0)
								{
									this.OnReceivePacket(xmlElement);
									return;
								}
							}
							else
							{
								xmlNode = xmlElement;
								num++;
							}
							break;
						}
						case XmlNodeType.EndElement:
							num--;
							if (num == 0) {
                                this.OnReceivePacket((XmlElement)xmlNode);
								return;
							}
							xmlNode = xmlNode.ParentNode;
							break;
						case XmlNodeType.Text:
						{
							// NUL characters in text are replaced by spaces before the text node
							// is built.
							string value = reader.Value.Replace('\0', ' ');
							XmlText xmlText = xmlDocument.CreateTextNode(value);
							XmlNode node2 = xmlNode.AppendChild(xmlText);
							break;
						}
						case XmlNodeType.CDATA:
						{
							XmlCDataSection xmlCDataSection = xmlDocument.CreateCDataSection(reader.Value);
							XmlNode node3 = xmlNode.AppendChild(xmlCDataSection);
							break;
						}
						case XmlNodeType.Comment:
						{
							XmlComment xmlComment = xmlDocument.CreateComment(reader.Value);
							XmlNode node4 = xmlNode.AppendChild(xmlComment);
							break;
						}
						case XmlNodeType.Whitespace:
						{
							XmlWhitespace xmlWhitespace = xmlDocument.CreateWhitespace(reader.Value);
							XmlNode node5 = xmlNode.AppendChild(xmlWhitespace);
							break;
						}
						case XmlNodeType.SignificantWhitespace:
						{
							XmlSignificantWhitespace xmlSignificantWhitespace = xmlDocument.CreateSignificantWhitespace(reader.Value);
							XmlNode node6 = xmlNode.AppendChild(xmlSignificantWhitespace);
							break;
						}
					}
					// If the connection drops or the stream ends partway through a packet, the
					// loop stops and the partial packet is discarded.
					if (!this.IsConnected || !reader.Read())
					{
						break;
					}
				}
			}
			catch(Exception)
			{
                // Logs the part built so far, then rethrows so ReadSession closes the connection.
                System.Diagnostics.Trace.Write(xmlDocument.OuterXml);
				throw;
			}
		}

		/// <summary>
		/// Consumes the whole stream for one connection. The first element must be the session tag,
		/// and any other first element disconnects. Each deeper element goes to ReadPacket, which
		/// consumes packet end tags, so the only end tag seen here is the session's own.
		/// </summary>
		private void ReadSession(XmlTextReader reader)
		{
			int num = 0;
            int port = 0;
			
			try
			{
                while (IsConnected && reader.Read())
				{
					// Every node read here refreshes IsReceiving, including comments and
					// whitespace between packets.
					this.lastReceiveTick = Environment.TickCount;
					XmlNodeType nodeType = reader.NodeType;
					if (nodeType != XmlNodeType.Element)
					{
						if (nodeType != XmlNodeType.EndElement)
						{
							continue;
						}
					}
					else
					{
						if (num > 0)
						{
                            ReadPacket(reader);
							continue;
						}
						if (this.receiveEvent != null)
						{
							bool flag = this.receiveEvent.Set();
						}
						num++;

                        if(string.Compare(reader.Name, SessionNodeName) == 0)
						{
							// A port attribute that parses as an int triggers a redirect. One that
							// does not parse is ignored, and the tag counts as a normal session
							// start.
							if (reader.AttributeCount > 0)
							{
								while (reader.MoveToNextAttribute())
								{
                                    if (string.Compare(reader.Name, PortAttributeName) == 0) {
                                        if (int.TryParse(reader.Value, out port)) {
                                            OnPacketLog(string.Format("<{0} port=\"{1}\">", SessionNodeName, port), PacketDirection.Recv);
                                            // Redirect steps: send the end tag; close without
                                            // completing, since this is the reader thread; reset
                                            // the start signal. If ReplaceBindPort accepts the
                                            // port, a bare session is opened on a new connection
                                            // with its own reader, and this thread then returns.
                                            CloseSession(true);
			                                CloseConnection(false, EventArgs.Empty);
                                            bool reset = this.sessionStartEvent.Reset();
											if (ReplaceBindPort(port))
                                            {
                                                bool connected = this.StartDefaultSession(true);
                                            }
											return;
										}
									}
								}
                                if(port != 0) {
                                    continue;
                                }
							}
                            OnPacketLog(string.Format("<{0}>", reader.Name), PacketDirection.Recv);
                            // inSession is set before OnBeginSession releases WaitSessionStart, so
                            // the waiter sees true.
                            this.inSession = true;
                            OnBeginSession(EventArgs.Empty);
                            continue;
						}
						else
						{
							DisConnect();
							return;
						}
					}
					if (this.receiveEvent != null)
					{
						this.receiveEvent.Set();
					}
					num--;
					OnPacketLog(string.Format("</{0}>", reader.Name), PacketDirection.Recv);
                    // OnEndSession is raised after the full disconnect, so its handlers see the
                    // connection closed.
                    this.inSession = false;
                    DisConnect();
                    OnEndSession(EventArgs.Empty);
					return;
				}
            }
			catch (Exception error)
			{
                // Parse or socket errors are reported and end the connection completely.
                ErrorEventArgs eventArgs = new ErrorEventArgs(error);
                OnError(eventArgs);
				CloseConnection(true, eventArgs);
			}
		}


		/// <summary>
		/// Thread body: wraps the socket stream in one XmlTextReader for the life of the
		/// connection. If the client was cleared before this ran, the resulting exception takes the
		/// same error-and-close path.
		/// </summary>
		private void ReadThreadProc()
		{
			try
			{
                NetworkStream networkStream = this.client.GetStream();
				XmlTextReader xmlTextReader = new XmlTextReader(networkStream);
				xmlTextReader.XmlResolver = null;
				this.ReadSession(xmlTextReader);
		        xmlTextReader.Close();
            } 
			catch (Exception error)
			{
                ErrorEventArgs eventArgs = new ErrorEventArgs(error);
                OnError(eventArgs);
                CloseConnection(true, eventArgs);
            }
		}

		/// <summary>
		/// Thread body: waits for sendSignal or heartBeatInterval, drains the send queue in order,
		/// and in an idle session sends a heartbeat instead. A write failure raises OnError and
		/// disconnects; the loop also ends when IsConnected turns false.
		/// </summary>
		private void WriteThreadProc()
		{
            if(this.client != null)
			{
				try
				{
                    NetworkStream networkStream = this.client.GetStream();
					StreamWriter streamWriter = new StreamWriter(networkStream, Encoding.UTF8);

                    while(IsConnected)
					{
                        // Returns on a signal or after heartBeatInterval ms; either way, an empty
                        // queue leads to a heartbeat while in a session.
                        this.sendSignal.WaitOne(this.heartBeatInterval, false);
                        if (!IsConnected) {
							break;
						}
						if (this.sendQueue.Count > 0)
						{
							while (this.sendQueue.Count > 0)
							{
								SendItem sendItem = this.sendQueue.Dequeue();
								try
								{
                                    // The event is set again right after this wait and Connect
                                    // pre-signals it, so the next wait normally finds it set.
                                    bool waited = this.receiveEvent.WaitOne(20000, false);
                                    bool set = this.receiveEvent.Set();
									sendItem.Send(this, streamWriter);
									
									streamWriter.Flush();
                                    // An auto-reset event releases one WaitSendDone caller per
                                    // item; a caller whose item is not yet written goes back to
                                    // waiting.
                                    this.sendDoneEvent.Set();
									
									if(!IsConnected) {
										break;
									}
								}
								catch(Exception ex)
								{
									OnError(new ErrorEventArgs(ex));
									DisConnect();
									streamWriter.Close();
									return;
								}
							}
						}
                        else if (this.inSession && !SendHeartBeat(streamWriter)) {
                            //失去连接
                            break;
                        }
					}

                    streamWriter.Close();
				} 
                catch (Exception error)
				{
                    ErrorEventArgs eventArgs = new ErrorEventArgs(error);
                    OnError(eventArgs);
                    CloseConnection(true, eventArgs);
                }
			}
		}

        /// <summary>
        /// Writes an XML comment, which may sit between elements of the stream without forming a
        /// packet, so it exercises the socket. A failed write closes the connection and returns
        /// false, which ends the writer loop.
        /// </summary>
        private bool SendHeartBeat(StreamWriter writer) {
			bool result = false;
			try
			{
                string str = "<!--heartbeat-->";
				writer.Write(str);
				writer.Flush();
                OnHeartCheck(EventArgs.Empty);				
                result = true;
			} 
            catch (Exception error)
			{
                ErrorEventArgs eventArgs = new ErrorEventArgs(error);
                OnError(eventArgs);
                CloseConnection(true, eventArgs);
            }
			return result;
		}

        /// <summary>
        /// Copies the delegate first, so an unsubscribe on another thread cannot null it between
        /// the check and the call.
        /// </summary>
        protected void OnHeartCheck(EventArgs e) {
            EventHandler handler = heartCheckHandler;
            if (handler != null) {
                handler(this, e);
            }
        }

		/// <summary>
		/// Blocks with no timeout until the item is written or the connection is lost. Only a write
		/// or a close sets sendDoneEvent, so the waiter for an item removed from the queue stays
		/// blocked until one of those happens. Returns Sended.
		/// </summary>
		public bool WaitSendDone(SendItem item)
		{
            if (IsConnected)
			{
                while (IsConnected && !item.Sended && this.sendDoneEvent.WaitOne())
				{
					if (item.Sended)
					{
						return true;
					}
				}
			}
			
			return item.Sended;
		}

		/// <summary>
		/// Queues raw text as a line; with waitDone it also waits until the text is written.
		/// Returns false when not connected, or when the wait ended without the item being written.
		/// </summary>
		protected bool SendLine(string value, bool waitDone)
		{
            if (IsConnected) {
				SendTextItem item = new SendTextItem(value);
				bool result = Send(item);
				if (waitDone) {
    				if (result) {
    					result = WaitSendDone(item);
    				}
				}
				return result;
			}
			return false;
		}

		/// <summary>
		/// True means queued, not written. It checks only IsConnected, not inSession.
		/// </summary>
		public bool Send(SendItem item)
		{
            if (IsConnected) {
                this.sendQueue.Enqueue(item);
                this.sendSignal.Set();
				return true;
			}
			return false;
		}

		/// <summary>
		/// False if the writer has already taken the item.
		/// </summary>
		public bool RemoveSendItem(SendItem item)
		{
            return this.sendQueue.Remove(item);
		}

		/// <summary>
		/// Writes the packet with no response registration, so any reply reaches only
		/// PacketDispatcher and the ReceivePacket subscribers.
		/// </summary>
		public bool SendPacket(Packet packet)
		{
            if (IsConnected)
			{
				SendPacketItem item = new SendPacketItem(packet);
                return Send(item);
			}
			return false;
		}

        /// <summary>
        /// These overloads build the IQPacket if needed and forward to the overloads that create
        /// the send item.
        /// </summary>
        public IIQAsyncResult SendIQPacket(IQPacketType iqType, string queryns, IQResponseEventHandler callback, object userState) {
            return SendIQPacket(iqType, new IQQuery(queryns), callback, userState);
        }

        public IIQAsyncResult SendIQPacket(IQPacketType iqType, IQQuery query, IQResponseEventHandler callback, object userState) {
            IQPacket packet = new IQPacket(iqType, query);
            return SendIQPacket(packet, callback, userState);
        }

        public IIQAsyncResult SendIQPacket(IQPacketType iqType, IQQuery query, IQResponseEventHandler callback) {
            return SendIQPacket(iqType, query, callback, (object)null);
        }

        public IIQAsyncResult SendIQPacket(IQPacketType iqType, IQQuery query, SyncCompletedHandler callback, object userState) {
            IQPacket packet = new IQPacket(iqType, query);
            return SendIQPacket(packet, callback, userState);
        }

		/// <summary>
		/// When not connected, the item is failed at once through OnResponse with null, so the
		/// caller still gets a completed error result to wait on. The overloads below do the same.
		/// </summary>
		public IIQAsyncResult SendIQPacket(IQPacket packet, IQResponseEventHandler callback, object userState)
		{
			SendIQPacketItem sendItem = new SendIQPacketItem((Packet)packet, callback, userState);
			bool sended = Send(sendItem);
			if (!sended)
			{
				sendItem.OnResponse(this, null);
			}			
			
			return sendItem;
		}

        public IIQAsyncResult SendIQPacket(IQPacketType iqType, IQQuery query, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState) {
            return SendIQPacket(new IQPacket(iqType, query), callback, completed, userState);
        }

        public IIQAsyncResult SendIQPacket(IQPacket packet, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState) {
            SendIQPacketItem sendItem = new SendIQPacketItem(packet, callback, completed, userState);
            bool sended = Send(sendItem);
            if (!sended) {
                sendItem.OnResponse(this, null);
            }

            return sendItem;
        }

        public IIQAsyncResult SendIQPacket(IQPacket packet, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState) {
            SendIQPacketItem sendItem = new SendIQPacketItem(packet, callback, pageCompleted, completed, userState);
            bool sended = Send(sendItem);
            if (!sended) {
                sendItem.OnResponse(this, null);
            }

            return sendItem;
        }

        public IIQAsyncResult SendIQPacket(IQPacket packet, SyncCompletedHandler callback, object userState) {
            SendIQPacketItem sendItem = new SendIQPacketItem(packet, callback, userState);
            bool sended = Send(sendItem);
            if (!sended) {
                sendItem.OnResponse(this, null);
            }

            return sendItem;
        }

        public IMsgAsyncResult SendMsgPacket(MsgPacket packet, MsgResponseEventHandler callback, object userState) {
            SendMsgPacketItem sendItem = new SendMsgPacketItem(packet, callback, userState);
            bool sended = Send(sendItem);
            if (!sended) {
                sendItem.OnResponse(this, null);
            }

            return sendItem;
        }

        public IMsgAsyncResult SendMsgPacket(MsgPacket packet, SyncCompletedHandler callback, object userState) {
            SendMsgPacketItem sendItem = new SendMsgPacketItem(packet, callback, userState);
            bool sended = Send(sendItem);
            if (!sended) {
                sendItem.OnResponse(this, null);
            }

            return sendItem;
        }

		/// <summary>
		/// Runs on the reader thread. With session logging on, it logs the full XML; otherwise it
		/// logs a one-line summary, so &lt;iq type="result" id="7"&gt;&lt;query
		/// ns="x"&gt;…&lt;/query&gt;&lt;/iq&gt; logs as &lt;iq type="result" id="7" &gt;&lt;query
		/// ns="x"/&gt;&lt;/iq&gt;. An override that skips this base leaves the node undispatched.
		/// </summary>
		protected virtual void OnReceivePacket(XmlElement Node)
		{
            if (ZalrelinConfig.AppConfig.Logger.SessionLog)
            {
                OnPacketLog(Node.OuterXml, PacketDirection.Recv);
            }
			else {
                StringBuilder buf = new StringBuilder();
                string action = Node.Name;
                StringBuilder sb = buf.AppendFormat("<{0} type=\"{1}\" id=\"{2}\" >", 
                    action, Node.GetAttribute("type"), Node.GetAttribute("id"));
				XmlElement queryNode = Node.FirstChild as XmlElement;
				if(queryNode != null) {
                    sb = buf.AppendFormat("<{0} ns=\"{1}\"/>", queryNode.Name, queryNode.GetAttribute("ns"));
				}
                sb = buf.AppendFormat("</{0}>", action);
                OnPacketLog(buf.ToString(), PacketDirection.Recv);
			}

            receiveQueue.Enqueue(Node);
            this.dispatchEvent.Set();
		}

        /// <summary>
        /// Thread body: each wake drains receiveQueue. A node with an id goes first to its pending
        /// response. Then every node goes to PacketDispatcher and to the ReceivePacket subscribers:
        /// through synchronizingObject's BeginInvoke, without waiting, when that is set, or
        /// directly otherwise. An exception skips only the rest of that node. The loop ends once it
        /// finds the connection gone.
        /// </summary>
        private void DispatchThreadProc()
        {
            while (IsConnected && dispatchEvent.WaitOne())
			{
                while (IsConnected && receiveQueue.Count > 0)
				{
					try
					{
                        XmlElement Node = receiveQueue.Dequeue();
						string text = Node.GetAttribute("id");
						if (!string.IsNullOrEmpty(text))
						{
							this.DispatchResponse(text, Node);

                            if (this.receiveEvent != null)
                            {
                                bool flag = this.receiveEvent.Set();
                            }
						}

						packetDispatcher.Dispatch(Node);

						ReceiveNodeHandler ev = receivePacketHandler;
						if(ev != null) {
                            if (synchronizingObject != null) {
                                IAsyncResult asyncResult = synchronizingObject.BeginInvoke(ev, new object[] { this, Node });
							}
							else {
								ev(this, Node);
							}
						}
					}
					catch(Exception ex)
					{
                        Trace.WriteLine("Dispatch Packet Error: " + ex.Message);
					}
				}
			}
        }

        /// <summary>
        /// Base for queue entries. Send runs on the writer thread with the shared writer and must
        /// call OnSended after writing, because WaitSendDone and SendLine rely on Sended.
        /// </summary>
        public abstract class SendItem
        {
            private bool sended;

            protected internal abstract void Send(Session session, StreamWriter writer);

			protected SendItem() {
			}

			public bool Sended {
				get {
					return sended;
				}
			}

            protected void OnSended()
            {
                this.sended = true;
            }
        }

        /// <summary>
        /// Writes the text with a line ending; used for the session start and end tags.
        /// </summary>
        public class SendTextItem : SendItem
        {
            private string text;

            public SendTextItem(string text)
            {
                this.text = text;
            }

            protected internal override void Send(Session session, StreamWriter writer)
            {
                writer.WriteLine(text);
                writer.Flush();
                OnSended();

                session.OnPacketLog(text, PacketDirection.Send);
            }
        }

        /// <summary>
        /// Assigns a generated id if the packet has none, serializes it into an element named by
        /// NodeName, and writes the root's XML with no declaration or line ending. Logging mirrors
        /// OnReceivePacket.
        /// </summary>
        public class SendPacketItem : SendItem
        {
            protected Packet packet;

            public SendPacketItem(Packet packet)
            {
                this.packet = packet;
            }

            protected internal override void Send(Session session, StreamWriter writer)
            {
                if (string.IsNullOrEmpty(this.packet.Id))
                {
                    this.packet.Id = session.GenID();
                }

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.AppendChild(xmlDocument.CreateElement(this.packet.NodeName));
                this.packet.Save(xmlDocument.DocumentElement);

                string text = xmlDocument.OuterXml;
                writer.Write(text);
                writer.Flush();

                if (ZalrelinConfig.AppConfig.Logger.SessionLog)
                {
                    session.OnPacketLog(text, PacketDirection.Send);
                }
				else {
					XmlElement root = xmlDocument.DocumentElement;
	                StringBuilder buf = new StringBuilder();
	                string action = root.Name;
	                StringBuilder sb = buf.AppendFormat("<{0} type=\"{1}\" id=\"{2}\" >", 
	                    action, root.GetAttribute("type"), root.GetAttribute("id"));
					XmlElement queryNode = root.FirstChild as XmlElement;
					if(queryNode != null) {
	                    sb = buf.AppendFormat("<{0} ns=\"{1}\"/>", queryNode.Name, queryNode.GetAttribute("ns"));
					}
	                sb = buf.AppendFormat("</{0}>", action);
                    session.OnPacketLog(buf.ToString(), PacketDirection.Send);
				}
                OnSended();
            }
        }

		/// <summary>
		/// A request that is also its own async result. Send on the writer registers it by id and
		/// writes it, with progress 5 then 10, and replies reach OnResponse through
		/// PendingResponse. It completes on a reply that is not paged, on the last page, on a null
		/// node from a failed send or a disconnect, or on Cancel. Callbacks run on the thread that
		/// completes it.
		/// </summary>
		public class SendIQPacketItem : SendPacketItem, IDisposable, IPacketResponseHandler, IIQAsyncResult, ITaskProgresser, IAsyncTask, IAsyncResult
		{
            /// <summary>
            /// Set by Send and cleared by Cancel.
            /// </summary>
            internal Session session;
            /// <summary>
            /// Null until Send generates it; the packet then carries the same id.
            /// </summary>
            private string id;
            private IQResponseEventHandler callback;
            private SyncPageReadHandler pageHandler;
            private SyncCompletedHandler syncHandler;
            private IQResponseEventArgs responseArgs;
            private object userState;
            private object syncLock = new object();
			private bool completed;
			private bool cancelled;
            private ManualResetEvent waitHandle;
            private int progress;

            private ProgressChangedEventHandler progressChanged;

            public SendIQPacketItem(IQPacket packet, IQResponseEventHandler callback, SyncPageReadHandler pagehandler, SyncCompletedHandler synchandler, object userState)
				: base(packet)
			{
                this.callback = callback;
                pageHandler = pagehandler;
                syncHandler = synchandler;
                this.userState = userState;
			}

            public SendIQPacketItem(IQPacket packet, IQResponseEventHandler callback, SyncCompletedHandler synchandler, object userState)
                : this(packet, callback, null, synchandler, userState) {
            }

            public SendIQPacketItem(IQPacket packet, SyncCompletedHandler synchandler, object userState)
                : base(packet) {
                syncHandler = synchandler;
                this.userState = userState;
            }

            /// <summary>
            /// Takes a base Packet. The IQPacket property casts it and throws InvalidCastException
            /// if it is not one.
            /// </summary>
            public SendIQPacketItem(Packet packet, IQResponseEventHandler callback, object userState)
				: base(packet)
			{
                this.callback = callback;
                this.userState = userState;
			}

			public string Id
			{
				get {
                    return id;
				}
			}

            /// <summary>
            /// Created on first request, already signalled if completion came earlier. SetCompleted
            /// signals it under the same lock, so a waiter cannot miss completion.
            /// </summary>
            public WaitHandle AsyncWaitHandle
            {
                get {
                    if(waitHandle == null) {
                        lock(syncLock) {
                            if(waitHandle == null) {
                                waitHandle = new ManualResetEvent(false);
                                if(completed) {
                                    waitHandle.Set();
                                }
                            }
                        }
                    }
                    return waitHandle;
                }
            }

            public bool CompletedSynchronously
            {
                get { return completed; }
            }

            public bool IsCompleted
            {
                get { return completed; }
            }

			public bool IsCancelled {
				get {
					return cancelled;
				}
			}

            public object AsyncState {
                get { 
                    return userState; 
                }
            }

			/// <summary>
			/// Before any reply, this creates and keeps an error result.
			/// </summary>
			public IQResponseEventArgs Response {
				get {
                    if (responseArgs == null) {
                        responseArgs = new IQResponseEventArgs(IQResponseType.error, userState);
					}
    				return responseArgs;
				}
			}

            /// <summary>
            /// Reports error until a reply or a failure records a result.
            /// </summary>
            public IQResponseType ResponseState {
                get { 
                    if (responseArgs == null) {
                        return IQResponseType.error;
                    }
                    return responseArgs.State;
                }
            }

            public int ProgressPercentage
            {
                get { return progress; }
            }

            public IQPacket IQPacket
            {
                get { return (IQPacket)this.packet; }
            }

            public event ProgressChangedEventHandler ProgressChanged
            {
                add
                {
                    ProgressChangedEventHandler ev, newev;
                    do
                    {
                        ev = progressChanged;
                        newev = (ProgressChangedEventHandler)Delegate.Combine(ev, value);
                    } while (ev != Interlocked.CompareExchange<ProgressChangedEventHandler>(ref progressChanged, newev, ev));
                }
                remove
                {
                    ProgressChangedEventHandler ev, newev;
                    do
                    {
                        ev = progressChanged;
                        newev = (ProgressChangedEventHandler)Delegate.Remove(ev, value);
                    } while (ev != Interlocked.CompareExchange<ProgressChangedEventHandler>(ref progressChanged, newev, ev));
                }
            }

            /// <summary>
            /// A fresh id is generated the first time, even if the packet already had one. The
            /// entry is registered before the bytes are written, so a fast reply finds it.
            /// </summary>
            protected internal override void Send(Session session, StreamWriter writer) {
				this.session = session;

                OnProgress(5);
				if (string.IsNullOrEmpty(this.id))
				{
                    this.id = session.GenID();
                    this.packet.Id = this.id;
				}
                session.AddResponse(this.id, this);
                base.Send(session, writer);
                OnProgress(10);
			}

            /// <summary>
            /// Dispose(false) does no work here, since everything sits under the disposing branch.
            /// </summary>
            ~SendIQPacketItem()
            {
                Dispose(false);
            }

            #region IDisposable 成员

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            /// <summary>
            /// Cancels first, which does nothing for a completed item, then closes the wait handle;
            /// a later AsyncWaitHandle call creates a new one.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Cancel();
                    if (waitHandle != null) {
                        waitHandle.Close();
                        waitHandle = null;
                    }
                }
            }

            /// <summary>
            /// Progress only rises and stops changing once the item is complete: after 55, a call
            /// with 10 is ignored.
            /// </summary>
            public void OnProgress(int percent)
            {
                if (!completed && percent > progress)
                {
                    progress = percent;
                    ProgressChangedEventHandler pcevt = progressChanged;
                    if (pcevt != null)
                    {
                        pcevt(this, new ProgressChangedEventArgs(percent, userState));
                    }
                }
            }

			/// <summary>
			/// Runs at most once, and only before completion. Removal from the send queue and the
			/// response table happens only after Send has set session and id. Then the cancelled
			/// callbacks run, the item completes, and the session is released.
			/// </summary>
			public void Cancel()
			{
                if (!completed && !cancelled) {
                    lock (syncLock) {
                        cancelled = true;

                        Session session = this.session;
                        if (session != null && this.id != null) {
                            this.session.RemoveSendItem(this);
                            session.TryRemoveResponse(this.id);
                        }
						
                        OnProgress(100);
                        RaiseCompleted(new IQResponseEventArgs(IQResponseType.cancelled, userState));
                        SetCompleted();
						
						this.session = null;
					}
				}
			}

            public bool WaitDone() {
                return WaitDone(-1);
            }

            /// <summary>
            /// -1 waits without limit. Returns true only when the recorded state is response;
            /// timeouts, errors and cancellations give false.
            /// </summary>
            public bool WaitDone(int millisecondsTimeout)
            {
                if (!completed) {
                    WaitHandle wh = this.AsyncWaitHandle;
                    wh.WaitOne(millisecondsTimeout, false);
                }
                return this.ResponseState == IQResponseType.response;
            }

            public bool WaitOne(TimeSpan timespan)
            {
                if (!completed) {
                    WaitHandle wh = this.AsyncWaitHandle;
                    wh.WaitOne(timespan, false);
                }
                return this.ResponseState == IQResponseType.response;
            }

            private void SetCompleted() {
                lock (syncLock) {
                    completed = true;
                    if (this.waitHandle != null) {
                        this.waitHandle.Set();
                    }
                }
            }

            private void RaiseCompleted(IQResponseEventArgs args) {
                OnProgress(100);

                IQResponseEventHandler callback = this.callback;
                if (callback != null) {
                    callback(this, args);
                }
                if (this.syncHandler != null) {
                    this.syncHandler(this, args.ToSyncCompletedEventArgs(userState));
                }
            }

            /// <summary>
            /// Every page reaches callback and pageHandler; syncHandler is called only after the
            /// last page.
            /// </summary>
            private void RaisePage(IQResponseEventArgs args, IQResponse page) {
                // Maps page progress into the range 10 to 100: a page at 50 percent gives 10 + 50
                // * 90 / 100 = 55.
                OnProgress(10 + page.ProgressPercentage * 90 / 100);

                IQResponseEventHandler callback = this.callback;
                if (this.callback != null) {
                    callback(this, args);
                }
                if (this.pageHandler != null) {
                    this.pageHandler(this, new SyncPageReadEventArgs(page.PageIndex, page.PageCount, page.PageSize, page.Total, this.responseArgs.SyncItems));
                }
                if (page.IsLastPage) {
                    if (this.syncHandler != null) {
                        this.syncHandler(this, args.ToSyncCompletedEventArgs(userState));
                    }
                }
            }

			#region IPacketResponseHandler 成员

			/// <summary>
			/// Returns false for a non-last page so PendingResponse keeps the entry for the next
			/// page, and true otherwise. A null node records an error. Exceptions from callbacks
			/// are traced, and the item still completes.
			/// </summary>
			public bool OnResponse(object sender, XmlElement Node)
			{
                try {
                    if (Node != null) {
                        this.responseArgs = new IQResponseEventArgs(Node, userState);

                        IQResponse response = this.responseArgs.ResponsePacket.Response;
                        if (response != null && response.IsPaging) {
                            RaisePage(this.responseArgs, response);
                            if (!response.IsLastPage) {
                                return false;
                            }
                        }
                        else {
                            RaiseCompleted(this.responseArgs);
                        }
                    }
                    else {
                        this.responseArgs = new IQResponseEventArgs(IQResponseType.error, userState);
                        RaiseCompleted(this.responseArgs);
                    }
                }
                catch (Exception ex) {
                    Trace.WriteLine(ex.Message);
                }
                SetCompleted();
                return true;
			}

			#endregion
		}

		/// <summary>
		/// A message request that completes on its first reply. Progress goes to 25 when Send
		/// starts, 50 once written, and 75 then 100 on the reply; unlike the IQ item, progress is
		/// not held to rise only. Callbacks receive the session as sender, which is null if the
		/// item was never written.
		/// </summary>
		public class SendMsgPacketItem : SendPacketItem, IDisposable, IPacketResponseHandler, IMsgAsyncResult, IAsyncTask, IAsyncResult
		{
            internal Session session;
            private string id;
            private MsgResponseEventHandler callback;
            private SyncCompletedHandler syncHandler;
            private MsgResponseEventArgs responseArgs;
            private object userState;
            private object syncLock = new object();
			private bool completed;
			private bool cancelled;
            private ManualResetEvent waitHandle;
            private ProgressChangedEventHandler progressChanged;

            public SendMsgPacketItem(MsgPacket packet, SyncCompletedHandler synchandler, object userState)
                : base(packet)
            {
                syncHandler = synchandler;
                this.userState = userState;
            }

            public SendMsgPacketItem(MsgPacket packet, MsgResponseEventHandler callback, object userState)
                : base(packet)
            {
                this.callback = callback;
                this.userState = userState;
            }

            public string Id
            {
                get {
                    return id;
                }
            }

            public WaitHandle AsyncWaitHandle
            {
                get {
                    if (waitHandle == null) {
                        lock (syncLock) {
                            if (waitHandle == null) {
                                waitHandle = new ManualResetEvent(false);
                                if (completed) {
                                    waitHandle.Set();
                                }
                            }
                        }
                    }
                    return waitHandle;
                }
            }

            public bool CompletedSynchronously
            {
                get { return completed; }
            }

            public bool IsCompleted
            {
                get { return completed; }
            }

            public bool IsCancelled {
                get {
                    return cancelled;
                }
            }

            public object AsyncState {
                get {
                    return userState;
                }
            }

            public MsgResponseEventArgs Response {
                get {
                    if (responseArgs == null) {
                        responseArgs = new MsgResponseEventArgs(MsgResponseType.error, userState);
                    }
                    return responseArgs;
                }
            }

            public MsgResponseType ResponseState {
                get {
                    if (responseArgs == null) {
                        return MsgResponseType.error;
                    }
                    return responseArgs.State;
                }
            }

            public MsgPacket MsgPacket
            {
                get { return (MsgPacket)this.packet; }
            }

            public event ProgressChangedEventHandler ProgressChanged
            {
                add
                {
                    ProgressChangedEventHandler ev, newev;
                    do
                    {
                        ev = progressChanged;
                        newev = (ProgressChangedEventHandler)Delegate.Combine(ev, value);
                    } while (ev != Interlocked.CompareExchange<ProgressChangedEventHandler>(ref progressChanged, newev, ev));
                }
                remove
                {
                    ProgressChangedEventHandler ev, newev;
                    do
                    {
                        ev = progressChanged;
                        newev = (ProgressChangedEventHandler)Delegate.Remove(ev, value);
                    } while (ev != Interlocked.CompareExchange<ProgressChangedEventHandler>(ref progressChanged, newev, ev));
                }
            }

            protected internal override void Send(Session session, StreamWriter writer) {
                this.session = session;

                ReportProgress(25);
                if (string.IsNullOrEmpty(this.id)) {
                    this.id = session.GenID();
                    this.packet.Id = this.id;
                }
                session.AddResponse(this.id, this);
                base.Send(session, writer);
                ReportProgress(50);
            }

            ~SendMsgPacketItem() {
                Dispose(false);
            }

            #region IDisposable 成员

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            /// <summary>
            /// Cancel runs whether or not disposing is set, so the finalizer also cancels an
            /// unfinished item and raises its callbacks on the finalizer thread.
            /// </summary>
            protected void Dispose(bool disposing) {
                Cancel();
                if (disposing)
                {
                    if (waitHandle != null) {
                        waitHandle.Close();
                        waitHandle = null;
                    }
                }
            }

            internal void ReportProgress(int percent) {
                ProgressChangedEventHandler pcevt = progressChanged;
                if (pcevt != null) {
                    pcevt(this, new ProgressChangedEventArgs(percent, userState));
                }
            }

            /// <summary>
            /// Follows the IQ item's Cancel rules. The session is cleared only after the callbacks,
            /// so they still receive it as sender.
            /// </summary>
            public void Cancel() {
                if (!completed && !cancelled) {
                    lock (syncLock) {
                        cancelled = true;

                        Session session = this.session;
                        if (session != null && this.id != null) {
                            this.session.RemoveSendItem(this);
                            session.TryRemoveResponse(this.id);
                        }
						
                        ReportProgress(100);
                        RaiseCompleted(new MsgResponseEventArgs(MsgResponseType.cancelled, userState));
                        SetCompleted();
						
						this.session = null;
					}
				}
			}

            public bool WaitDone() {
                return WaitDone(-1);
            }

            /// <summary>
            /// True only for the notify state; timeouts, errors and cancellations give false.
            /// </summary>
            public bool WaitDone(int millisecondsTimeout)
            {
                if (!completed) {
                    WaitHandle wh = this.AsyncWaitHandle;
                    wh.WaitOne(millisecondsTimeout, false);
                }
                return this.ResponseState == MsgResponseType.notify;
            }

            public bool WaitOne(TimeSpan timespan)
            {
                if (!completed) {
                    WaitHandle wh = this.AsyncWaitHandle;
                    wh.WaitOne(timespan, false);
                }
                return this.ResponseState == MsgResponseType.notify;
            }

            private void SetCompleted() {
                lock (syncLock) {
                    completed = true;
                    if (this.waitHandle != null) {
                        this.waitHandle.Set();
                    }
                }
            }

            private void RaiseCompleted(MsgResponseEventArgs args) {
                MsgResponseEventHandler callback = this.callback;
                if (callback != null) {
                    callback(session, args);
                }
                if (this.syncHandler != null) {
                    this.syncHandler(session, args.ToSyncCompletedEventArgs(userState));
                }
            }

			#region IPacketResponseHandler 成员

			/// <summary>
			/// Each reply, or a null node from a failed send or a disconnect, completes the item.
			/// It returns true so the pending entry is removed.
			/// </summary>
			public bool OnResponse(object sender, XmlElement Node)
			{
                try {
                    ReportProgress(75);
                    if (Node != null) {
                        this.responseArgs = new MsgResponseEventArgs(Node, userState);
                    }
                    else {
                        this.responseArgs = new MsgResponseEventArgs(MsgResponseType.error, userState);
                    }
                    ReportProgress(100);
                    RaiseCompleted(this.responseArgs);
                }
                catch (Exception ex) {
                    Trace.WriteLine(ex.Message);
                }
                SetCompleted();
                return true;
			}

			#endregion
		}

    }
}
