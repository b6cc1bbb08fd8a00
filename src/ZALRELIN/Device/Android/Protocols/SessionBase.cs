/*
 * Holds the connection target and event plumbing that sessions share. One of three Init overloads
 * sets the target: an IPEndPoint, a host and port, or values copied from another session with new
 * ports. ReplaceBindPort can change the port afterwards. The On helpers raise events.
 * BeginSession, DisConnected and ReplacePort are queued through synchronizingObject when one is
 * set, while EndSession, Error and PacketLog always run inline. PacketLog subscriptions use a
 * compare-exchange loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.IO;

using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
    public class SessionBase : IDisposable
    {
        #region Constructors and Destructors

        public SessionBase()
        {
        }

        /// <summary>
        /// The finalizer passes false, so overrides of Dispose(bool) can skip managed cleanup on
        /// the finalizer thread.
        /// </summary>
        ~SessionBase()
        {
            Dispose(false);
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, finalization is suppressed so Dispose(false) does not run
            // a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Sets the IP endpoint for this TCP client.
        /// </summary>
        public void Init(System.Net.IPEndPoint remoteEP)
        {
            // Clears hostname so only the endpoint form of the target is set, and copies its port
            // into port.
            ipEP = remoteEP;
            hostname = null;
            port = remoteEP.Port;
        }

        /// <summary>
        /// Sets the host name and port for this TCP client.
        /// </summary>
        public void Init(string newhost, int newport)
        {
            ipEP = null;
            hostname = newhost;
            port = newport;
        }

        public void Init(SessionBase session, int newPort, int remotePort)
        {
            // ipEP is copied by reference, so both sessions share one IPEndPoint, and
            // ReplaceBindPort on either session changes the port seen by both.
            ipEP = session.ipEP;
            hostname = session.hostname;
            port = newPort;
            this.remotePort = remotePort;
        }

        public bool ReplaceBindPort(int newPort)
        {
            // Updates port and the endpoint before raising ReplacePort, so handlers observe the
            // new values; the method returns true in every case.
            port = newPort;

            if (ipEP != null)
            {
                ipEP.Port = newPort;
            }

            OnReplacePort(newPort);
            return true;
        }

        public string GenID()
        {
            // Ids count up per session from lastpid's start of 0, giving PC1, then PC2, and so on.
            lastpid++;
            return string.Format("PC{0}", lastpid);
        }

        #endregion

        #region Private Methods

        protected virtual void OnBeginSession(EventArgs args)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            EventHandler handler = BeginSession;

            if (handler != null)
            {
                if (synchronizingObject != null)
                {
                    // BeginInvoke queues the handler on the synchronizing object's thread and
                    // returns without waiting for it.
                    synchronizingObject.BeginInvoke(handler, new object[] { this, args });
                }
                else
                {
                    handler(this, args);
                }
            }
        }

        protected virtual void OnEndSession(EventArgs args)
        {
            EventHandler handler = EndSession;

            if (handler != null)
            {
                // Unlike BeginSession, this handler is called on the raising thread even when a
                // synchronizing object is set.
                handler(this, args);
            }
        }

        internal void LogPacket(string value, PacketDirection dir)
        {
            OnPacketLog(value, dir);
        }

        protected void OnPacketLog(string value, PacketDirection dir)
        {
            PacketLogHandler handler = m_PacketLog;
            if (handler != null)
            {
                handler(value, dir);
            }
        }

        protected virtual void OnDisconnect(EventArgs e)
        {
            EventHandler handler = DisConnected;

            if (handler != null)
            {
                if (synchronizingObject != null)
                {
                    synchronizingObject.BeginInvoke(handler, new object[] { this, e });
                }
                else
                {
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// Calls the <see cref="Error"/> event handler, if one is registered.
        /// </summary>
        /// <remarks>
        /// Registered callbacks will be invoked from within this method.
        /// </remarks>
        protected virtual void OnError(System.IO.ErrorEventArgs e)
        {
            // The exception message is logged with direction Error before the Error handlers run;
            // a null exception skips the log.
            Exception ex = e.GetException();
            if (ex != null)
            {
                OnPacketLog(ex.Message, PacketDirection.Error);
            }

            System.IO.ErrorEventHandler handler = Error;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnReplacePort(int newPort)
        {
            ReplacePortHandler handler = ReplacePort;

            if (handler != null)
            {
                if (synchronizingObject != null)
                {
                    // The handler is queued, and this method does not wait for it to finish.
                    IAsyncResult call = synchronizingObject.BeginInvoke(handler, new object[] { this, newPort });
                }
                else
                {
                    handler(this, newPort);
                }
            }
        }

        #endregion

        #region Protected Fields

        public const string SessionNodeName = "session";

        protected string hostname;
        protected int port;
        protected int remotePort;
        protected System.Net.IPEndPoint ipEP;
        protected bool inSession = false;
        protected int lastpid = 0;
        protected ISynchronizeInvoke synchronizingObject;

        /// <summary>
        /// Backing delegate for the PacketLog event; it is read once in OnPacketLog and replaced
        /// only through compare-exchange.
        /// </summary>
        private PacketLogHandler m_PacketLog;

        #endregion Protected Fields

        #region Properties

        public bool InSession{
            get { return inSession; }
        }

        /// <summary>
        /// Gets or sets the object used to marshal event-handler calls.
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get { return synchronizingObject; }
            set { synchronizingObject = value; }
        }

        public int Port
        {
            get { return port; }
        }

        public int RemotePort
        {
            get { return remotePort; }
        }

		#endregion Properties

        #region Events

        public event EventHandler BeginSession;
        public event EventHandler EndSession;

        public event PacketLogHandler PacketLog
        {
            add
            {
                PacketLogHandler handler = null;
                PacketLogHandler comparand;
                do
                {
                    // Each pass snapshots the field and builds the combined delegate; the exchange
                    // publishes it only if the field still equals the snapshot. If two threads add
                    // at once, one exchange fails and that thread retries on the new value, so
                    // both handlers are kept.
                    comparand = m_PacketLog;
                    handler = (PacketLogHandler)Delegate.Combine(comparand, value);
                } while ((comparand != System.Threading.Interlocked.CompareExchange<PacketLogHandler>(ref m_PacketLog, handler, comparand)));
            }
            remove
            {
                PacketLogHandler handler = null;
                PacketLogHandler comparand;
                do
                {
                    comparand = m_PacketLog;
                    // Delegate.Remove returns the same delegate when value is not subscribed, so
                    // the exchange succeeds and leaves the list unchanged.
                    handler = (PacketLogHandler)Delegate.Remove(comparand, value);
                } while ((comparand != System.Threading.Interlocked.CompareExchange<PacketLogHandler>(ref m_PacketLog, handler, comparand)));
            }
        }

        public event EventHandler DisConnected;
        public event System.IO.ErrorEventHandler Error;
        public event ReplacePortHandler ReplacePort;

        #endregion
    }
}
