namespace AndroidApps
{
    using System;
    using System.IO;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;

    /// <summary>
    /// The half of DeviceFileStream that speaks the file channel: each request is a DataHeader;
    /// a read is answered by a ReadResponse whose size says how many raw bytes follow (below 0
    /// on error), a write is accepted by a WriteResponse with code 0 before its raw bytes go,
    /// a flush is answered by a FlushResponse, and a close request ends the channel.
    /// </summary>
    internal partial class DeviceFileStream
    {
        public static DeviceFileStream Create(AndroidDevice device, string deviceFilePath, FileStreamAccess mode, FileOptions options, long fileSize, int timeout, SyncCompletedHandler completed, object userState)
        {
            FileStreamMode streamMode;
            switch (mode)
            {
                case FileStreamAccess.Read:
                    streamMode = FileStreamMode.read;
                    break;
                case FileStreamAccess.ReadWrite:
                    streamMode = FileStreamMode.write;
                    break;
                case FileStreamAccess.Create:
                    streamMode = FileStreamMode.create;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
            return Create(device, deviceFilePath, streamMode, options, fileSize, timeout, completed, userState);
        }

        /// <summary>
        /// Asks the device for count bytes at the current position; returns how many bytes it
        /// sends (below 0 when it refuses).
        /// </summary>
        private long taskDataRequest(long count)
        {
            SendHeader(new DataHeader(this.id, DataCode.ReadRequest, this.pos, count));
            DataHeader response = ReceiveHeader(DataCode.ReadResponse);
            return response.size;
        }

        /// <summary>
        /// Announces count bytes to be written at the current position; true when the device
        /// accepts them. A refusal for space or size throws with the device's code.
        /// </summary>
        private bool taskAssertDataRequest(long count)
        {
            SendHeader(new DataHeader(this.id, DataCode.WriteRequest, this.pos, count));
            DataHeader response = ReceiveHeader(DataCode.WriteResponse);
            if (response.code == (int)DataErrorCode.NotEnoughSpace || response.code == (int)DataErrorCode.FileTooLarge)
            {
                throw new AndroidFileStreamException("Write stream refused", response.code);
            }
            return response.code == (int)DataErrorCode.None;
        }

        public override void Flush()
        {
            if (this.transfer.IsConnected && (this.mode & FileStreamMode.write) == FileStreamMode.write)
            {
                SendHeader(new DataHeader(this.id, DataCode.FlushRequest, this.pos, 0));
                DataHeader response = ReceiveHeader(DataCode.FlushResponse);
                if (response.code != (int)DataErrorCode.None)
                {
                    throw new AndroidFileStreamException("Flush stream refused", response.code);
                }
            }
        }

        /// <summary>
        /// Before the channel goes: what was written is flushed, then the device is told the
        /// stream is closed. A channel that already dropped is left alone.
        /// </summary>
        private void reserveBeforeDispose()
        {
            try
            {
                if (this.transfer.IsConnected && this.mode != 0)
                {
                    Flush();
                    SendHeader(new DataHeader(this.id, DataCode.CloseRequest, this.pos, 0));
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Close file stream error: " + e.Message);
            }
        }

        private unsafe void SendHeader(DataHeader header)
        {
            byte[] bytes = new byte[DataHeader.SizeOfDataHeader];
            for (int i = 0; i < DataHeader.SizeOfDataHeader; i++)
            {
                bytes[i] = header.buff[i];
            }
            Stream stream = this.transfer.Stream;
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private unsafe DataHeader ReceiveHeader(DataCode expected)
        {
            byte[] bytes = new byte[DataHeader.SizeOfDataHeader];
            Stream stream = this.transfer.Stream;
            int read = 0;
            while (read < bytes.Length)
            {
                int n = stream.Read(bytes, read, bytes.Length - read);
                if (n <= 0)
                {
                    throw new AndroidFileStreamException("Stream has been disconnect.");
                }
                read += n;
            }
            DataHeader header = new DataHeader();
            for (int i = 0; i < DataHeader.SizeOfDataHeader; i++)
            {
                header.buff[i] = bytes[i];
            }
            if (header.type != expected)
            {
                throw new AndroidFileStreamException(string.Format("Stream protocol exception: expect {0} actual {1}", expected, header.type));
            }
            return header;
        }
    }
}
