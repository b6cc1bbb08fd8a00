/*
 * Manages the link to the device daemon: one command session, reached over adb port forwarding in
 * USB mode or directly by address over WiFi, plus file-transfer sessions that need a file port
 * bound on the daemon. Connect sets the mode, serial and command port that the rest of the class
 * relies on, so it has to run before NewFileTransferSession or BindFilePort. The binding state
 * (m_uidIndex, m_requestedUidIndex, m_filePort) is shared by all file sessions and is cleared when
 * the command session disconnects. Close and Dispose tear down the file sessions first, then the
 * command session, and in USB mode also the adb forwards.
 */
namespace AndroidApps
{
    using System;
    using System.Collections.Generic;
	using System.Diagnostics;
    using System.IO;

    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;

	internal class DeviceSessionManager : IDisposable
	{
        private AndroidDevice m_owner;
        private Session m_session;
        private TransferCoordinator m_transfer;
        /// <summary>
        /// Local port the command session connects to: filled in by adb forwarding in USB mode, or
        /// the daemon port in WiFi mode; 0 until Connect runs.
        /// </summary>
        private int m_commandPort;
        private int m_daemonPort;
        /// <summary>
        /// Local end of the file channel, set only after a bind request completes within its wait.
        /// </summary>
        private int m_filePort;
        private DeviceConnectionMode m_connMode;
        private string m_serial;
        /// <summary>
        /// Every session handed out by NewFileTransferSession, kept so they can all be disconnected
        /// together.
        /// </summary>
        private List<FileTransferSession> m_filetransferSessions;

        public DeviceSessionManager(AndroidDevice owner)
        {
            m_owner = owner;

            m_daemonPort = DaemonConfig.DaemonPort;
            m_session = new Session();
            m_session.PacketLog += AndroidLoger.PacketLog;

            m_session.BeginSession += new EventHandler(OnBeginSession);
            m_session.EndSession += new EventHandler(OnEndSession);
            m_session.DisConnected += new EventHandler(OnDisConnected);
            m_session.ReplacePort += new ReplacePortHandler(OnReplacePort);

            m_filetransferSessions = new List<FileTransferSession>();
        }

        public Session CommandSession
        {
            get { return m_session; }
        }

        public int LocalPort
        {
            get { return m_commandPort; }
        }

        public FileTransferSession NewFileTransferSession
        {
            get
            {
                // Each read creates, binds and registers a new session. The file channel uses the
                // port numbers just after the command ones, e.g. command port 6000 and daemon port
                // 7000 give local port 6001 and requested index 7001.
                FileTransferSession session = new FileTransferSession();

                int uidIndex = m_daemonPort + 1;
                int localPort = m_commandPort + 1;

                session.PacketLog += AndroidLoger.PacketLog;
                session.ReplacePort += OnReplacePort;

                BindFilePort(m_session, localPort, uidIndex);

                // Uses the bound port and index, which may be the device's reply rather than the
                // requested index. If binding failed, the index is 0 and the file port keeps its
                // earlier value.
                session.Init(m_session, m_filePort, m_uidIndex);

                m_filetransferSessions.Add(session);

                return session;
            }
        }

        #region Transfer Coordinator
        public TransferCoordinator Coordinator
        {
            get
            {
                // Created on first use and disposed in ReleaseResources.
                if (m_transfer == null)
                {
                    m_transfer = new TransferCoordinator(this.m_owner); ;
                }
                return m_transfer;
            }
        }
        #endregion

        public DeviceConnectionMode ConnectionMode
        {
            get { return m_connMode; }
        }
        
        #region dispose
        ~DeviceSessionManager()
        {
            ReleaseResources(false);
        }
        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Managed objects are released only from Dispose, but the adb unforward also runs from the
        /// finalizer. Disposed-object and IO errors are ignored and others are traced, so unforward
        /// errors do not escape.
        /// </summary>
        protected void ReleaseResources(bool disposing)
        {
            if (disposing)
            {
                DisconnectFileSessions();

                if (m_transfer != null)
                {
                    m_transfer.Dispose();
                }
                m_session.Dispose();
            }
            if (m_connMode == DeviceConnectionMode.USB)
            {// unforward port if exist
                try
                {
                    if (m_commandPort != 0)
                    {
                        bool removed = AdbHelper.UnForward(m_owner, m_commandPort, m_serial);
                    }
                    if (m_filePort != 0)
                    {
                        bool removed = AdbHelper.UnForward(m_owner, m_filePort, m_serial);
                    }
                }
                catch (ObjectDisposedException)
                {

                }
                catch (IOException)
                {

                }
                catch (Exception ex)
                {
                    Trace.WriteLine("UnForward error: " + ex.Message);
                }
            }
        }
        #endregion

        public void CancelConnection()
        {
            m_session.CancelConnect();    
        }

        public bool ConnectByAddress(string targetIP)
        {
            return Connect(targetIP, DeviceConnectionMode.WiFi, null);
        }
        public bool ConnectViaAdb(string serial)
        {
            return Connect(DaemonConfig.HostAddress, DeviceConnectionMode.USB, serial);
        }
        private bool Connect(string targetIP, DeviceConnectionMode connMode, string serial)
        {
            bool result = true;
            // If a session is already running, nothing changes and true is returned.
            if (!m_session.InSession)
            {
                m_connMode = connMode;
                bool forwarded;
                if (m_connMode == DeviceConnectionMode.USB)
                {
                    m_serial = serial;
                    // m_commandPort is passed by ref, so the local port chosen for the forward
                    // comes back in it.
                    forwarded = AdbHelper.Forward(m_owner, ref m_commandPort, m_daemonPort, m_serial);
                }
                else
                {
                    if (m_commandPort == 0)
                    {
                        // WiFi keeps any earlier command port; only a port of 0 takes the daemon
                        // port.
                        m_commandPort = DaemonConfig.DaemonPort;
                    }
                    forwarded = true;
                }
                result = forwarded;
                if (forwarded)
                {
                    m_session.Init(targetIP, m_commandPort);
                    //  ignore the return result, the wait function will validate it.
                    bool ret = m_session.StartSession(m_connMode, 0);

                    // Success is decided by this 20-second wait, not by the return value of
                    // StartSession.
                    result = m_session.WaitSessionStart(20000);
                }
            }

            // Any failure, whether in forwarding or in starting the session, disconnects the
            // session.
            if (!result)
            {
                m_session.DisConnect();
            }
            return result;
        }

        public void Close()
        {
            DisconnectFileSessions();
            if (m_session.InSession)
            {
                m_session.KillSession();
            }
            else
            {
                m_session.DisConnect();
            }
        }
        public void DisconnectFileSessions()
        {
            // Iterates over a copy, so the list can change while sessions disconnect; afterwards
            // every entry is forgotten.
            FileTransferSession[] transferSessions = m_filetransferSessions.ToArray();
            foreach (FileTransferSession transfer in transferSessions)
            {
                transfer.DisConnect();
            }

            m_filetransferSessions.Clear();
        }
        public void RemoveFileSession(FileTransferSession transfer)
        {
            // Only forgets the session; it does not disconnect it.
            bool removed = m_filetransferSessions.Remove(transfer);
        }

        private void OnReplacePort(object sender, int port)
        {
            // In USB mode, a new port reported by any session is forwarded over adb again; WiFi
            // mode needs nothing.
            if (m_connMode == DeviceConnectionMode.USB)
            {
                bool ret = AdbHelper.Forward(this.m_owner, port, m_serial);
            }

        }
        private void OnBeginSession(object sender, EventArgs e)
        {
            AndroidLoger.ActionLog("command channel connected!");
        }
        private void OnEndSession(object sender, EventArgs e)
        {
            AndroidLoger.ActionLog("command channel disconnected!");
        }
        private void OnDisConnected(object sender, EventArgs e)
        {
            // The binding state is cleared here; UnbindFilePort sends nothing when the session is
            // no longer connected.
            UnbindFilePort(m_session);
        }

        #region File Binding

        private int m_uidIndex;
        private int m_requestedUidIndex;

        public bool BindFilePort(Session session, int localPort, int uidIndex)
        {
            // Binding is skipped when already bound to uidIndex, or when the current binding came
            // from a request for this same uidIndex that the device answered with another port.
            // E.g. a request for 7001 answered with 7005 leaves m_uidIndex 7005 and
            // m_requestedUidIndex 7001, so a later call with 7001 skips and returns true.
            if (m_uidIndex != uidIndex && (m_uidIndex == 0 || m_requestedUidIndex != uidIndex))
            {
                if (m_uidIndex != 0)
                {
                    UnbindFilePort(session);
                }
                m_uidIndex = 0;
                m_requestedUidIndex = uidIndex;

                IIQAsyncResult bindPortTask = FileRequests.BindFilePort(session, uidIndex, m_owner.IsDaemonReady, delegate(object sender, IQResponseEventArgs e)
                {
                    if (e.State == IQResponseType.response)
                    {
                        BindPortResponse r = e.GetResponse<BindPortResponse>();
                        int port = r.port;

                        if (port != 0)
                        {
                            // A nonzero port from the device replaces the requested index.
                            m_uidIndex = port;
                        }
                    }
                });
                // On timeout m_uidIndex stays 0, m_filePort is unchanged and the method returns
                // false.
                if (bindPortTask.WaitDone(30000))
                {
                    // The request completed without a usable port, so the requested index is used.
                    if (m_uidIndex == 0)
                    {
                        m_uidIndex = uidIndex;
                    }

                    if (m_connMode == DeviceConnectionMode.USB)
                    {
                        // localPort is passed by ref, so adb may choose another local port, and
                        // that port becomes m_filePort.
                        bool added = AdbHelper.Forward(m_owner, ref localPort, m_uidIndex, m_serial);
                    }

                    m_filePort = localPort;
                }
            }
            return (m_uidIndex != 0);
        }
        /// <summary>
        /// Returns true only when an unbind request was sent over a connected session. The index is
        /// cleared in every case, while m_filePort keeps its value.
        /// </summary>
        public bool UnbindFilePort(Session session)
        {
            bool ret = false;
            if (m_uidIndex != 0)
            {
                if (session.IsConnected)
                {
                    IAsyncTask task = FileRequests.UnBindFilePort(session, m_uidIndex, m_owner.IsDaemonReady, null);
                    // Waits up to 20 seconds and then cancels; either way the forward is removed
                    // and the index is cleared.
                    if (!task.WaitDone(20000))
                    {
                        task.Cancel();
                    }
                    if (m_connMode == DeviceConnectionMode.USB)
                    {
                        bool removed = AdbHelper.UnForward(m_owner, m_filePort, m_serial);
                    }
                    m_uidIndex = 0;
                    ret = true;
                }
            }
            m_uidIndex = 0;
            return ret;
        }
        #endregion
    }
}
