// Stand-in for the adb daemon (adbd) of an Android phone: the device side of adb's transport
// protocol on a loopback TCP port, as the real adb server speaks it after `adb connect`.
// 24-byte little-endian message headers (command, arg0, arg1, data length, data checksum, magic);
// CNXN, OPEN, OKAY, WRTE, CLSE. Services: shell:, exec:, sync:, tcp:N. A phone that has not yet
// allowed this computer (Unauthorized) answers CNXN with AUTH tokens, refuses every signature, and
// after the host's public key waits, as its "Allow USB debugging?" dialog does, until Allow.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInPhone
{
    /// <summary>Serves adb transport connections made by the adb server to this phone's port.</summary>
    class AdbDevice
    {
        /// <summary>
        /// An accept thread takes each TCP connection and runs an AdbConnection on its own thread,
        /// which reads 24-byte headers and their data and dispatches them. Each OPEN gets an
        /// AdbStream under a counting local id and a service thread that runs AdbServices.Serve and
        /// closes the stream when it returns. AdbStream queues WRTE data for a blocking Read and
        /// splits writes into WRTE chunks of the host's max payload, one awaiting OKAY at a time.
        /// Connections that sent a public key while Unauthorized wait in the shared asking list
        /// until Allow sends each its CNXN.
        /// </summary>
        public const uint A_SYNC = 0x434e5953, A_CNXN = 0x4e584e43, A_OPEN = 0x4e45504f,
            A_OKAY = 0x59414b4f, A_CLSE = 0x45534c43, A_WRTE = 0x45545257, A_AUTH = 0x48545541;
        const uint A_VERSION = 0x01000001;
        const int MaxData = 256 * 1024;
        const uint AuthToken = 1, AuthSignature = 2, AuthPublicKey = 3;

        readonly Phone phone;
        readonly TcpListener listener;
        readonly List<AdbConnection> asking = new List<AdbConnection>();
        public volatile bool Unauthorized;

        public AdbDevice(Phone phone, TcpListener listener)
        {
            this.phone = phone;
            this.listener = listener;
        }

        public void Start()
        {
            var t = new Thread(AcceptLoop) { IsBackground = true, Name = "adb-accept" };
            t.Start();
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                client.NoDelay = true;
                var conn = new AdbConnection(this, client);
                new Thread(conn.Run) { IsBackground = true, Name = "adb-transport" }.Start();
            }
        }

        /// <summary>The host sent its public key: the dialog asks the user; false once allowed.</summary>
        bool Ask(AdbConnection conn)
        {
            lock (asking)
            {
                if (!Unauthorized) return false;
                asking.Add(conn);
            }
            Log.Write("adb: Allow USB debugging? (kill -USR1 " + System.Diagnostics.Process.GetCurrentProcess().Id + " allows it)");
            return true;
        }

        /// <summary>The user taps Allow: the hosts that are waiting get the connect banner.</summary>
        public void Allow()
        {
            List<AdbConnection> waiting;
            lock (asking) { Unauthorized = false; waiting = new List<AdbConnection>(asking); asking.Clear(); }
            Log.Write("the user allowed USB debugging from this computer");
            foreach (var conn in waiting)
                conn.SendBanner();
        }

        /// <summary>One transport: the adb server's connection to this phone.</summary>
        internal class AdbConnection
        {
            readonly AdbDevice device;
            readonly Phone phone;
            readonly TcpClient client;
            readonly NetworkStream net;
            readonly object sendLock = new object();
            readonly Dictionary<uint, AdbStream> streams = new Dictionary<uint, AdbStream>();
            uint nextLocalId = 1;
            internal int maxPayload = 4096;

            public AdbConnection(AdbDevice device, TcpClient client)
            {
                this.device = device;
                this.phone = device.phone;
                this.client = client;
                this.net = client.GetStream();
            }

            public void Run()
            {
                try
                {
                    byte[] head = new byte[24];
                    while (ReadFull(net, head, 24))
                    {
                        uint cmd = BitConverter.ToUInt32(head, 0);
                        uint arg0 = BitConverter.ToUInt32(head, 4);
                        uint arg1 = BitConverter.ToUInt32(head, 8);
                        // The checksum at bytes 16 to 19 and the magic at 20 to 23 are never
                        // checked, and the length is not bounded, unlike adbd, which drops a
                        // packet whose magic is not the command XOR 0xffffffff or whose data
                        // exceeds its max payload.
                        int len = (int)BitConverter.ToUInt32(head, 12);
                        byte[] data = new byte[len];
                        if (len > 0 && !ReadFull(net, data, len)) break;
                        Handle(cmd, arg0, arg1, data);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("adb transport: " + ex.Message);
                }
                finally
                {
                    lock (device.asking) device.asking.Remove(this);
                    CloseAll();
                    try { client.Close(); } catch { }
                }
            }

            void Handle(uint cmd, uint arg0, uint arg1, byte[] data)
            {
                if (Log.Debug) Log.Write(string.Format("adb <- {0} {1} {2} ({3} bytes)", Encoding.ASCII.GetString(BitConverter.GetBytes(cmd)), arg0, arg1, data.Length));
                switch (cmd)
                {
                    case A_CNXN:
                        {
                            // The host's CNXN: version, its max payload and its banner ("host::features=...").
                            maxPayload = (int)Math.Min(arg1, (uint)MaxData);
                            CloseAll();
                            Log.Write("adb: host connected (" + Encoding.ASCII.GetString(data).TrimEnd('\0') + ")");
                            if (device.Unauthorized)
                                SendToken();
                            else
                                SendBanner();
                            break;
                        }
                    case A_OPEN:
                        {
                            // Any OPEN is served, even while Unauthorized and whatever arg0 and
                            // arg1 hold, unlike adbd, which opens a service only on an online
                            // transport and only for a nonzero arg0 and a zero arg1.
                            string dest = Encoding.UTF8.GetString(data).TrimEnd('\0');
                            AdbStream s;
                            lock (streams)
                            {
                                s = new AdbStream(this, nextLocalId++, arg0);
                                streams[s.LocalId] = s;
                            }
                            var t = new Thread(() => RunService(s, dest)) { IsBackground = true, Name = "adb-service" };
                            t.Start();
                            break;
                        }
                    case A_OKAY:
                        {
                            AdbStream s = Find(arg1);
                            if (s != null) s.OnOkay(arg0);
                            break;
                        }
                    case A_WRTE:
                        {
                            AdbStream s = Find(arg1);
                            if (s != null)
                            {
                                s.OnData(data);
                                Send(A_OKAY, s.LocalId, s.RemoteId, null);
                            }
                            break;
                        }
                    case A_CLSE:
                        {
                            AdbStream s = Find(arg1);
                            if (s != null) s.OnRemoteClose();
                            break;
                        }
                    case A_AUTH:
                        if (arg0 == AuthSignature)
                            SendToken();
                        else if (arg0 == AuthPublicKey && !device.Ask(this))
                            SendBanner();
                        break;
                }
            }

            internal void SendBanner()
            {
                Send(A_CNXN, A_VERSION, MaxData, Encoding.ASCII.GetBytes(phone.Banner));
            }

            void SendToken()
            {
                var token = new byte[20];
                new Random().NextBytes(token);
                Send(A_AUTH, AuthToken, 0, token);
            }

            void RunService(AdbStream s, string dest)
            {
                try
                {
                    Log.Write("adb: open " + dest);
                    AdbServices.Serve(phone, s, dest);
                }
                catch (Exception ex)
                {
                    Log.Write("adb service " + dest + ": " + ex.Message);
                }
                finally
                {
                    s.Close();
                }
            }

            AdbStream Find(uint localId)
            {
                lock (streams)
                {
                    AdbStream s;
                    return streams.TryGetValue(localId, out s) ? s : null;
                }
            }

            internal void Remove(AdbStream s)
            {
                lock (streams) streams.Remove(s.LocalId);
            }

            void CloseAll()
            {
                List<AdbStream> all;
                lock (streams) { all = new List<AdbStream>(streams.Values); streams.Clear(); }
                foreach (var s in all) s.OnRemoteClose();
            }

            internal void Send(uint cmd, uint arg0, uint arg1, byte[] data)
            {
                int len = data == null ? 0 : data.Length;
                if (Log.Debug) Log.Write(string.Format("adb -> {0} {1} {2} ({3} bytes)", Encoding.ASCII.GetString(BitConverter.GetBytes(cmd)), arg0, arg1, len));
                uint sum = 0;
                for (int i = 0; i < len; i++) sum += data[i];
                byte[] head = new byte[24];
                BitConverter.GetBytes(cmd).CopyTo(head, 0);
                BitConverter.GetBytes(arg0).CopyTo(head, 4);
                BitConverter.GetBytes(arg1).CopyTo(head, 8);
                BitConverter.GetBytes((uint)len).CopyTo(head, 12);
                BitConverter.GetBytes(sum).CopyTo(head, 16);
                BitConverter.GetBytes(cmd ^ 0xffffffff).CopyTo(head, 20);
                lock (sendLock)
                {
                    net.Write(head, 0, 24);
                    if (len > 0) net.Write(data, 0, len);
                    net.Flush();
                }
            }
        }

        internal static bool ReadFull(Stream s, byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }
    }

    /// <summary>
    /// One adb stream (an OPENed service) seen as a Stream: reads take what WRTE brought, writes
    /// go out as WRTE packets, each waiting for the host's OKAY before the next.
    /// </summary>
    class AdbStream : Stream
    {
        readonly AdbDevice.AdbConnection conn;
        public readonly uint LocalId;
        public uint RemoteId;
        readonly Queue<byte[]> inbound = new Queue<byte[]>();
        byte[] current;
        int currentPos;
        bool remoteClosed, localClosed, opened;
        readonly object sync = new object();
        bool ackPending;

        public AdbStream(AdbDevice.AdbConnection conn, uint localId, uint remoteId)
        {
            this.conn = conn;
            LocalId = localId;
            RemoteId = remoteId;
        }

        /// <summary>Accepts the OPEN: the host may now write.</summary>
        public void Accept()
        {
            if (opened) return;
            opened = true;
            conn.Send(AdbDevice.A_OKAY, LocalId, RemoteId, null);
        }

        public void OnOkay(uint remoteId)
        {
            lock (sync)
            {
                RemoteId = remoteId;
                ackPending = false;
                Monitor.PulseAll(sync);
            }
        }

        public void OnData(byte[] data)
        {
            lock (sync)
            {
                if (data.Length > 0) inbound.Enqueue(data);
                Monitor.PulseAll(sync);
            }
        }

        public void OnRemoteClose()
        {
            lock (sync)
            {
                remoteClosed = true;
                Monitor.PulseAll(sync);
            }
        }

        public bool RemoteClosed { get { lock (sync) return remoteClosed; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (sync)
            {
                while (current == null || currentPos >= current.Length)
                {
                    if (inbound.Count > 0) { current = inbound.Dequeue(); currentPos = 0; continue; }
                    if (remoteClosed || localClosed) return 0;
                    Monitor.Wait(sync);
                }
                int n = Math.Min(count, current.Length - currentPos);
                Buffer.BlockCopy(current, currentPos, buffer, offset, n);
                currentPos += n;
                return n;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!opened) Accept();
            while (count > 0)
            {
                int n = Math.Min(count, conn.maxPayload);
                byte[] chunk = new byte[n];
                Buffer.BlockCopy(buffer, offset, chunk, 0, n);
                lock (sync)
                {
                    while (ackPending && !remoteClosed) Monitor.Wait(sync);
                    if (remoteClosed) throw new IOException("adb stream closed by the host");
                    ackPending = true;
                }
                conn.Send(AdbDevice.A_WRTE, LocalId, RemoteId, chunk);
                offset += n;
                count -= n;
            }
        }

        /// <summary>Waits until the host acknowledged the last write (so closing loses nothing).</summary>
        public override void Flush()
        {
            lock (sync)
            {
                while (ackPending && !remoteClosed) Monitor.Wait(sync, 5000);
            }
        }

        /// <summary>Refuses the OPEN, or closes an accepted stream.</summary>
        public override void Close()
        {
            bool send;
            lock (sync)
            {
                send = !localClosed && !remoteClosed;
                localClosed = true;
                Monitor.PulseAll(sync);
            }
            if (send)
            {
                try
                {
                    Flush();
                    conn.Send(AdbDevice.A_CLSE, opened ? LocalId : 0, RemoteId, null);
                }
                catch (Exception) { }
            }
            conn.Remove(this);
            base.Close();
        }

        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
