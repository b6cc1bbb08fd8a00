/*
 * Exposes a file on an Android device as a Stream whose bytes travel over a separate TCP
 * file-transfer session, while control messages go as IQ packets over the device session. The
 * static Create methods are serialized by one shared lock. They build the instance, send the open
 * query, and wait for either commonResponse or a direct Connect to link the transfer socket and
 * record the length. Random-access streams announce each read or write chunk before moving bytes,
 * while sequential streams announce the whole remainder once and then stream it. Disposing tears
 * down and unregisters the transfer session.
 */
namespace AndroidApps
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal partial class DeviceFileStream : Stream
    {
        private AndroidDevice device;

        /// <summary>
        /// The socket session the bytes go over, taken from the device at construction and removed
        /// from the device and disposed in Dispose.
        /// </summary>
        private FileTransferSession transfer;
        private string deviceFilePath;
        /// <summary>
        /// Reset to 0 by commonResponse when the open fails, which turns CanRead, CanWrite and
        /// CanSeek false.
        /// </summary>
        private FileStreamMode mode;
        private FileOptions options;
        private int id;

        /// <summary>
        /// Local cursor: Seek, reads and writes move it.
        /// </summary>
        private long pos;

        /// <summary>
        /// Upper bound for reads and End seeks, set from the device's response when opening or by
        /// SetLength.
        /// </summary>
        private long len;

        /// <summary>
        /// For sequential writes, true once the remaining range has been announced, so later writes
        /// skip the request; Create's direct-connect paths set it true up front.
        /// </summary>
        private bool isConnected;
        private bool disposed;
        /// <summary>
        /// The same role for sequential reads: once true, Read pulls bytes straight from the socket
        /// without another data request.
        /// </summary>
        private bool canAssertPos;

        private int timeout = 60000;

        protected DeviceFileStream(AndroidDevice device, string deviceFilePath, FileStreamMode mode, FileOptions options, int timeout)
        {
            this.device = device;
            this.transfer = device.FileTransfer;
            this.deviceFilePath = deviceFilePath;
            this.mode = mode;
            // Only these three flags are kept; any other FileOptions bits from the caller are
            // dropped.
            this.options = options & (FileOptions.DeleteOnClose | FileOptions.SequentialScan | FileOptions.RandomAccess);
            this.timeout = timeout;
            this.id = 0;

            // Random access is the default: unless sequential scan was asked for, RandomAccess is
            // added, so both flags stay set if the caller passed both.
            if ((this.options & FileOptions.SequentialScan) != FileOptions.SequentialScan)
            {
                this.options |= FileOptions.RandomAccess;
            }
        }

        public override bool CanRead
        {
            get
            {
                return this.transfer.IsConnected && (mode & FileStreamMode.read) == FileStreamMode.read;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return this.transfer.IsConnected && (mode & FileStreamMode.write) == FileStreamMode.write;
            }
        }

        public override bool CanSeek
        {
            get
            {
                // Seeking needs a live socket, an open that did not fail (mode non-zero) and
                // random access; the direct-connect Create paths strip RandomAccess, so those
                // streams cannot seek.
                return this.transfer.IsConnected && mode != 0 && (options & FileOptions.RandomAccess) == FileOptions.RandomAccess;
            }
        }
        public override int ReadTimeout
        {
            get
            {
                // Maps onto the socket's receive timeout when a TcpClient exists.
                TcpClient tcpc = this.transfer.TcpClient;
                return tcpc != null ? tcpc.ReceiveTimeout : base.ReadTimeout;
            }

            set
            {
                base.ReadTimeout = value;
                TcpClient tcpc = this.transfer.TcpClient;
                if (tcpc != null)
                {
                    tcpc.ReceiveTimeout = value;
                }
            }
        }
        public override int WriteTimeout
        {
            get
            {
                // Maps onto the socket's send timeout when a TcpClient exists.
                TcpClient tcpc = this.transfer.TcpClient;
                return tcpc != null ? tcpc.SendTimeout : base.WriteTimeout;
            }

            set
            {
                base.WriteTimeout = value;
                TcpClient tcpc = this.transfer.TcpClient;
                if (tcpc != null)
                {
                    tcpc.SendTimeout = value;
                }
            }
        }
        public override long Position
        {
            get
            {
                return pos;
            }

            set
            {
                // Goes through Seek, so setting it throws when CanSeek is false and is clamped the
                // same way.
                Seek(value, SeekOrigin.Begin);
            }
        }

        public override long Length
        {
            get
            {
                return len;
            }
        }

        public override bool CanTimeout
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Wait limit for device requests, separate from the socket's read and write timeouts.
        /// </summary>
        public int Timeout
        {
            get
            {
                return this.timeout;
            }

            set
            {
                this.timeout = value;
            }
        }

        /// <summary>
        /// A 24-byte wire header: id at 0, type at 4 and size at 8, with code and offset sharing
        /// bytes 16 to 23; buff overlays all 24 bytes for raw copying.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = DataHeader.SizeOfDataHeader)]
        public unsafe struct DataHeader
        {
            public const int SizeOfDataHeader = 24;
            [FieldOffset(0)]
            public int id;
            [FieldOffset(4)]
            public DataCode type;
            [FieldOffset(8)]
            public long size;
            [FieldOffset(16)]
            public int code;
            [FieldOffset(16)]
            public long offset;

            [FieldOffset(0)]
            public fixed byte buff[SizeOfDataHeader];

            /// <summary>
            /// code is zeroed first to satisfy definite assignment, then writing offset overwrites
            /// those same bytes, so code reads the first four bytes of offset.
            /// </summary>
            public DataHeader(int id, DataCode type, long offset, long size)
            {
                this.id = id;
                this.type = type;
                this.code = 0;
                this.offset = offset;
                this.size = size;
            }
        }

        public enum DataCode
        {
            WriteRequest = 1,
            ReadRequest = 2,
            FlushRequest = 3,
            WriteResponse = 4,
            ReadResponse = 5,
            FlushResponse = 6,
            CloseRequest = 7,
        }

        public enum DataErrorCode
        {
            None = 0,
            NotEnoughSpace = 21,
            FileTooLarge = 22,
        }
        #region 静态方法

        /// <summary>
        /// Shared by all instances, so across every device only one stream is being opened at a
        /// time.
        /// </summary>
        private static readonly object PublicLock = new object();

        public static DeviceFileStream Create(AndroidDevice device, string deviceFilePath, FileStreamAccess mode, FileOptions options, int timeout, SyncCompletedHandler completed, object userState)
        {
            return Create(device, deviceFilePath, mode, options, 0, timeout, completed, userState);
        }

        public static DeviceFileStream Create(AndroidDevice device, string deviceFilePath, FileStreamMode mode, FileOptions options, int timeout, SyncCompletedHandler completed, object userState)
        {
            return Create(device, deviceFilePath, mode, options, 0L, timeout, completed, userState);
        }

        /// <summary>
        /// There are three open paths. With the daemon ready, one FileStreamQuery is sent and
        /// commonResponse does the connect. Otherwise reads send ReceiveFileQuery, while writes
        /// first create the file and then send SendFileQuery with the size; both of these connect
        /// directly. Each wait uses the full timeout.
        /// </summary>
        private static DeviceFileStream create(AndroidDevice device, string deviceFilePath, FileStreamMode mode, FileOptions options, long fileSize, int timeout, SyncCompletedHandler completed, object userState)
        {
            DeviceFileStream fs = new DeviceFileStream(device, deviceFilePath, mode, options, timeout);

            IQPacketType iqType = IQPacketType.get;
            // Any mode other than pure read, including read-write, is sent as a set request.
            if (mode != FileStreamMode.read)
            {
                iqType = IQPacketType.set;
            }

            IIQAsyncResult result;
            if (device.IsDaemonReady)
            {
                result = device.Session.SendIQPacket(
                    new IQPacket(iqType, new FileStreamQuery(deviceFilePath, mode, fs.transfer.RemotePort, fileSize)),
                    fs.commonResponse, completed, userState);
                if (result.WaitDone(timeout))
                {
                    return fs;
                }
            }
            else if (mode == FileStreamMode.read)
            {
                result = device.Session.SendIQPacket(new IQPacket(iqType, new ReceiveFileQuery(deviceFilePath, fs.transfer.RemotePort)), fs.commonResponse, null, userState);
                // Connect is attempted before waiting on the response, and both must succeed.
                if (fs.transfer.Connect() && result.WaitDone(timeout))
                {
                    // Direct streams are forced sequential and marked as already announced, so the
                    // first Read or Write sends no data request.
                    fs.options |= FileOptions.SequentialScan;
                    fs.options &= ~FileOptions.RandomAccess;
                    fs.isConnected = fs.canAssertPos = true;
                    return fs;
                }
            }
            else
            {
                // Creating the file has no response handler; its completion only gates the
                // SendFileQuery.
                result = device.Session.SendIQPacket(new IQPacket(iqType, new CreateFileQuery(deviceFilePath, false)), null, null, userState);
                if (result.WaitDone(timeout))
                {
                    result = device.Session.SendIQPacket(
                    new IQPacket(iqType, new SendFileQuery(deviceFilePath, fileSize, fs.transfer.RemotePort)),
                    fs.commonResponse, completed, userState);
                    if (fs.transfer.Connect() && result.WaitDone(timeout))
                    {
                        fs.options |= FileOptions.SequentialScan;
                        fs.options &= ~FileOptions.RandomAccess;
                        fs.isConnected = fs.canAssertPos = true;
                        return fs;
                    }
                }
            }

            // On timeout or failure the half-built stream is disposed before throwing, releasing
            // its transfer session; the device's error text and code are used when a response
            // arrived.
            fs.Dispose();

            if (result != null)
            {
                var response = result.Response;
                if (response != null)
                {
                    throw new AndroidFileStreamException("Create file stream Exception: " + response.ErrorText, response.ErrorCode);
                }
            }
            throw new AndroidFileStreamException("Create file stream Exception");
        }

        public static DeviceFileStream Create(AndroidDevice device, string deviceFilePath, FileStreamMode mode, FileOptions options, long fileSize, int timeout, SyncCompletedHandler completed, object userState)
        {
            lock (PublicLock)
            {
                return create(device, deviceFilePath, mode, options, fileSize, timeout, completed, userState);
            }
        }

        /// <summary>
        /// Thumbnail streams are read-only and sequential; commonResponse connects the socket and
        /// sets the length from the response.
        /// </summary>
        public static DeviceFileStream GetMediaThumbnailStream(AndroidDevice device, string deviceFilePath, int mediaId, ThumbnailType thumbType, int width, int height, int timeout)
        {
            lock (PublicLock)
            {
                DeviceFileStream fs = new DeviceFileStream(device, deviceFilePath, FileStreamMode.read, FileOptions.SequentialScan, timeout);

                IIQAsyncResult result = device.Session.SendIQPacket(
                    IQPacketType.get, new MediaThumbnailQuery(mediaId, deviceFilePath, fs.transfer.RemotePort, thumbType, width, height),
                    fs.commonResponse, null, null);

                if (result.WaitDone(timeout))
                {
                    return fs;
                }

                fs.Dispose();

                if (result != null)
                {
                    // A request still pending when the wait ends is cancelled before throwing.
                    if (!result.IsCompleted)
                    {
                        result.Cancel();
                    }

                    if (result.Response != null)
                    {
                        throw new AndroidFileStreamException(
                            "Create file stream Exception: " + result.Response.ErrorText, result.Response.ErrorCode);
                    }
                }
                throw new AndroidFileStreamException("Create file stream Exception");
            }
        }

        #endregion
        #region 共用response接口

        /// <summary>
        /// Runs when the open request completes. A response carrying a ReceiveFileResponse sets the
        /// length and calls TryConnect(2, 1000); if that fails, the event is turned into an error
        /// so the waiting Create throws. Any other outcome disables the stream by zeroing mode.
        /// </summary>
        private void commonResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                ReceiveFileResponse response = e.GetResponse<ReceiveFileResponse>();
                if (response != null)
                {
                    //文件流连接
                    this.len = response.length;
                    if (!transfer.TryConnect(2, 1000))
                    {
                        e.State = IQResponseType.error;
                        e.ErrorText = "File transport connect failure.";

                        this.mode = (FileStreamMode)0;
                    }
                }
                else
                {
                    this.mode = (FileStreamMode)0;
                }
            }
            else
            {
                this.mode = (FileStreamMode)0;
            }
        }

        #endregion
        #region 基本法

        public void Close(int timeout)
        {
            if (timeout < -1)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            base.Close();
        }

        /// <summary>
        /// The disposed flag makes the teardown run once even if Close and Dispose are both called;
        /// reserveBeforeDispose runs before the session is unregistered, disconnected and disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposed = true;

                this.reserveBeforeDispose();

                device.RemoveTransferSession(transfer);
                transfer.DisConnect();
                transfer.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only moves the local cursor. Results below 0 clamp to 0, and results past the end clamp
        /// to len unless the stream is writable. Example: with len 100, Seek(-10, End) gives 90,
        /// and Seek(50, End) gives 100 read-only or 150 writable.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!this.CanSeek)
            {
                throw new InvalidOperationException("This stream not support seek");
            }

            long tmp = this.pos;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    tmp = offset; break;
                case SeekOrigin.Current:
                    tmp += offset; break;
                case SeekOrigin.End:
                    tmp = len + offset; break;
            }

            if (tmp < 0)
            {
                tmp = 0;
            }
            else if (tmp > this.len && !this.CanWrite)
            {
                tmp = len;
            }

            this.pos = tmp;

            return this.pos;
        }

        #endregion
        #region Read

        /// <summary>
        /// Random-access read: asks taskDataRequest for at most the remaining bytes and gets back
        /// the size the device will send. A non-positive size is returned as-is, a size larger than
        /// asked throws, and otherwise that many bytes are read. Example: len 100, pos 90, count 32
        /// asks for 10.
        /// </summary>
        private int normalRead(byte[] buf, int offset, int count)
        {
            count = (int)Math.Min(count, len - pos);
            int realSize = (int)taskDataRequest(count);
            if (realSize > 0)
            {
                if (realSize <= count)
                {
                    realSize = realRead(buf, offset, count, realSize);
                }
                else
                {
                    throw new AndroidFileStreamException(string.Format("Read stream exception: expect size {0} actual {1}", count, realSize));
                }
            }
            return realSize;
        }

        /// <summary>
        /// Loops because a socket read may return fewer bytes than asked; stops early if the stream
        /// returns 0 and returns the bytes actually received.
        /// </summary>
        private int realRead(byte[] buf, int offset, int count, int sizeExpect)
        {
            Stream stream = transfer.Stream;
            int sizeActual = 0;

            while (sizeActual < sizeExpect)
            {
                int len = stream.Read(buf, offset + sizeActual, sizeExpect - sizeActual);
                if (len <= 0)
                {
                    break;
                }

                sizeActual += len;
            }

            this.pos += sizeExpect;

            return sizeActual;
        }

        public override int Read(byte[] buf, int offset, int count)
        {
            // At or past len, returns 0 without touching the socket, which is how callers see end
            // of file.
            if (pos >= len)
            {
                return 0;
            }

            if (transfer.IsConnected)
            {
                int ret = 0;
                if ((options & FileOptions.SequentialScan) != FileOptions.SequentialScan)
                {
                    ret = normalRead(buf, offset, count);
                }
                else
                {
                    // Sequential: the first read announces the whole remainder (len - pos) once; a
                    // negative reply leaves canAssertPos false and the read returns 0.
                    if (!canAssertPos)
                    {
                        this.canAssertPos = taskDataRequest(this.len - this.pos) >= 0;
                    }

                    if (canAssertPos)
                    {
                        count = (int)Math.Min((long)count, this.len - this.pos);
                        ret = realRead(buf, offset, count, count);
                    }
                }

                return ret;
            }

            // A disconnected socket is reported as a disposed stream named by the device path.
            throw new ObjectDisposedException(this.deviceFilePath);
        }

        #endregion
        #region Write

        /// <summary>
        /// Raw socket write; pos advances by the full count because Stream.Write sends all bytes or
        /// throws.
        /// </summary>
        private void normalWrite(byte[] buf, int offset, int count)
        {
            Stream stream = transfer.Stream;
            stream.Write(buf, offset, count);
            this.pos += count;
        }


        public override void Write(byte[] buf, int offset, int count)
        {
            // A zero or negative count does nothing, even on a disconnected stream.
            if (count > 0)
            {
                if (transfer.IsConnected)
                {
                    if ((options & FileOptions.SequentialScan) != FileOptions.SequentialScan)
                    {
                        // Random access: each chunk is announced with its size first; if
                        // taskAssertDataRequest returns false, nothing is written.
                        if (taskAssertDataRequest(count))
                        {
                            normalWrite(buf, offset, count);
                        }
                    }
                    else
                    {
                        // Sequential: the remaining range len - pos is announced once, and every
                        // later call writes straight through.
                        if (!this.isConnected)
                        {
                            this.isConnected = taskAssertDataRequest(len - pos);
                        }

                        if (this.isConnected)
                        {
                            normalWrite(buf, offset, count);
                        }
                    }
                }
                else
                {
                    throw new AndroidFileStreamException("Stream has been disconnect.");
                }
            }
        }

        #endregion
        #region 功能性重写

        /// <summary>
        /// Changes only the local length, which bounds reads and End seeks, and pulls pos back if
        /// it lies beyond. Example: len 100, pos 80, SetLength(50) leaves pos 50.
        /// </summary>
        public override void SetLength(long value)
        {
            if (!this.CanWrite)
            {
                throw new InvalidOperationException();
            }

            this.len = value;

            if (this.pos > this.len)
            {
                this.pos = this.len;
            }
        }

        #endregion
    }
}
