/*
 * Manages one TCP connection whose stream callers use for transfers, with endpoint data taken from
 * the inherited ipEP, hostname and port fields. Connect creates a client and keeps it and its
 * stream only when the attempt succeeds, and TryConnect repeats Connect with pauses between tries.
 * DisConnect clears both fields and closes the client, and Dispose(true) runs it before base
 * disposal.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// Socket Session
    /// </summary>
    public class FileTransferSession : SessionBase, IDisposable
    {
        #region Fields (2) 

        private TcpClient mClient;
        private Stream mStream;

        #endregion Fields 

        #region Constructors (1) 

        public FileTransferSession()
        {
        }

        #endregion Constructors 

        #region Properties (3) 

        public bool IsConnected
        {
            get
            {
                return mClient != null
                    && mClient.Connected;
            }
        }

        public TcpClient TcpClient
        {
            get { return mClient; }
        }

        public Stream Stream
        {
            get { return mStream; }
        }
        #endregion Properties 

        #region Methods (4) 

        // Protected Methods (1) 

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisConnect();
            }

            base.Dispose(disposing);
        }

        // Public Methods (3) 

        public bool Connect()
        {
            // An existing connection is reused, so repeated calls do not open a second client.
            if (!IsConnected)
            {
                var client = new TcpClient();

                try
                {
                    // ipEP is tried first, then hostname and port when both are set; exceptions
                    // are only traced, and success is judged afterwards by client.Connected.
                    if (ipEP != null)
                    {
                        client.Connect(this.ipEP);
                    }
                    if (!string.IsNullOrEmpty(hostname) && port != 0)
                    {
                        client.Connect(this.hostname, this.port);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }

                if (client.Connected)
                {
                    mClient = client;
                    mStream = client.GetStream();
                    Trace.WriteLine("[FileSession] Connect Ok.");
                }
                else
                {
                    // A failed client is closed and the fields keep their previous values.
                    client.Close();
                    Trace.WriteLine("[FileSession] Connect fail.");
                }

            }

            return mClient != null
                && mClient.Connected;
        }

        /// <summary>
        /// 尝试连接，如果不成功，返回 false
        /// </summary>
        /// <param name="tryTimes">重试次数</param>
        /// <param name="intervel">重试时间间隔 ms</param>
        /// <returns></returns>
        public bool TryConnect(int tryTimes, int intervel)
        {
            // Sleeps after every failed attempt, including the last, so tryTimes 3 with intervel
            // 500 can wait 1500 ms in total. A tryTimes of 0 makes no attempt and reports the
            // current state.
            for (int i = 0; i < tryTimes; i++)
            {
                if (Connect())
                {
                    return true;
                }
                Thread.Sleep(intervel);
            }

            return this.IsConnected;
        }


        /// <summary>
        /// 关闭连接
        /// </summary>
        public void DisConnect()
        {
            TcpClient client = mClient;
            if (client != null)
            {
                // Clearing the field first makes IsConnected false at once, before the slower
                // socket shutdown.
                mClient = null;

                if (client.Connected)
                {
                    try
                    {
                        // Closes the socket with a timeout that lets queued data be sent; failures
                        // are reported through OnPacketLog as PacketDirection.Error rather than
                        // thrown.
                        client.Client.Close(1000);
                    }
                    catch (Exception ex)
                    {
                        OnPacketLog(ex.Message, PacketDirection.Error);
                    }
                }

                client.Close();

                mStream = null;

                Trace.WriteLine("[FileSession] DisConnnected");
            }
        }
        #endregion Methods 
    }
}
