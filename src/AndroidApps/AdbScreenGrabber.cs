/*
 * Captures an Android device's screen as a Bitmap by talking to the local adb server over TCP.
 * Each capture opens a socket to the server, selects the device by serial with a transport
 * request, then sends a framebuffer request on the same socket. The reply carries a version number
 * and a header, which FramebufferHeader turns into the image size and the position of each colour
 * channel. The pixel stream that follows is copied straight into the locked bitmap memory, with
 * 32-bit pixels reordered on the way. FormatRequest builds the requests, and ReadFully, WriteFully
 * and ReadOkay carry all of the socket traffic.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace AndroidApps // Android
{
    internal class AdbScreenGrabber
    {
        private const int AdbPort = 5037; //the port which the adb daemon is listening
        /// <summary>
        /// Send and receive timeout in milliseconds, applied to each new socket; the constructor
        /// sets it to 5000.
        /// </summary>
        private int _timeout;
        private string _serialNumber;

        internal AdbScreenGrabber(string serialNumber)
        {
            SerialNumber = serialNumber;
            _timeout = 5000;
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            private set { _serialNumber = value; }
        }

        /// <summary>
        /// Opens a fresh connection on every call. Returns null when any protocol step before the
        /// bitmap is created fails, and lets connection exceptions reach the caller.
        /// </summary>
        public Bitmap CaptureScreen()
        {
            return GrabFramebuffer(SerialNumber);
        }

        /// <summary>
        /// Every path through the loop ends in break, so it runs at most once and acts as a block
        /// that can be left early. The socket is shut down and closed after it whatever the
        /// outcome.
        /// </summary>
        private unsafe Bitmap GrabFramebuffer(string serialNumber)
        {
            Bitmap bitmap = null;
            var socket = ConnectToDevice(serialNumber);
            while (socket != null)
            {
                // FormatRequest prefixes the 12-byte command with its length in hex, giving
                // 000Cframebuffer:.
                var request = FormatRequest("framebuffer:");

                var ok = WriteFully(socket, request);
                if (!ok)
                {
                    break;
                }
                if (!ReadOkay(socket))
                {
                    break;
                }

                // The first four bytes are the version number, which picks the header layout.
                var versionBytes = new byte[4];
                ok = ReadFully(socket, versionBytes);
                if (!ok)
                {
                    break;
                }

                var header = new FramebufferHeader();

                var version = BitConverter.ToInt32(versionBytes, 0);

                var headerLength = header.GetHeaderLength(version);
                // GetHeaderLength counts 4-byte integers: version 16 gives 3 (12 bytes) and
                // version 1 gives 12 (48 bytes). Any other version gives 0, and ParseHeader then
                // returns false.
                var headerBytes = new byte[headerLength*4];

                ok = ReadFully(socket, headerBytes);
                if (!ok)
                {
                    break;
                }
                ok = header.ParseHeader(version, headerBytes);
                // Zero or negative dimensions, or a negative data size, end the capture with no
                // bitmap.
                if (!ok || header.Width <= 0 || header.Height <= 0 || header.DataSize < 0)
                {
                    break;
                }

                // The adb framebuffer service waits for one byte from the client after sending the
                // header, and only then streams the pixels.
                var nudge = new byte[1];
                ok = WriteFully(socket, nudge);
                if (!ok)
                {
                    break;
                }

                var format = PixelFormat.Format32bppArgb;
                // 16-bit data is copied as RGB565 without conversion. Anything else must be 4
                // bytes per pixel, with each channel's byte inside the pixel, or the capture ends.
                if (header.Version == 16 || (header.Version == 1 && header.BitsPerPixel == 16))
                {
                    format = PixelFormat.Format16bppRgb565;
                }
                if (format == PixelFormat.Format32bppArgb)
                {
                    var pixelBytes = header.BitsPerPixel >> 3;
                    if (pixelBytes != 4 ||
                        !IsChannelInPixel(header.RedOffset, pixelBytes) ||
                        !IsChannelInPixel(header.GreenOffset, pixelBytes) ||
                        !IsChannelInPixel(header.BlueOffset, pixelBytes) ||
                        (header.AlphaLength != 0 && !IsChannelInPixel(header.AlphaOffset, pixelBytes)))
                    {
                        break;
                    }
                }
                bitmap = new Bitmap(header.Width, header.Height, format);
                var bitmapData = bitmap.LockBits(new Rectangle(0, 0, header.Width, header.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);

                var buffer = new byte[8192];
                var dataSize = header.DataSize;
                var totalReceived = 0;
                var pending = 0;

                // The declared size must fit in the locked pixel memory, because the stream below
                // writes straight into it. For example, 1080x1920 at 4 bytes per pixel has a
                // stride of 4320, so it allows at most 4320*1920 = 8,294,400 bytes.
                if ((long) dataSize > (long) Math.Abs(bitmapData.Stride) * header.Height)
                {
                    bitmap.UnlockBits(bitmapData);
                    bitmap.Dispose();
                    bitmap = null;
                    break;
                }

                // The stream's capacity equals dataSize, so a write past it throws instead of
                // running outside the bitmap.
                var stream = new UnmanagedMemoryStream((byte*) bitmapData.Scan0, dataSize, dataSize, FileAccess.ReadWrite);
                var bytesPerPixel = header.BitsPerPixel >> 3;
                // Channel bit offsets become byte indexes within a pixel; for example, a red
                // offset of 16 gives byte 2.
                var redIndex = header.RedOffset/8;
                var blueIndex = header.BlueOffset/8;
                var greenIndex = header.GreenOffset/8;
                var alphaIndex = header.AlphaOffset/8;
                while (totalReceived < dataSize)
                {
                    // New data lands after any leftover bytes from the previous chunk, so a pixel
                    // split across two receives is joined before it is converted.
                    var received = socket.Receive(buffer, pending, buffer.Length - pending, SocketFlags.None);
                    totalReceived += received;
                    if (received > 0)
                    {
                        var available = pending + received;
                        var usable = available;
                        if (format == PixelFormat.Format32bppArgb)
                        {
                            // Only whole pixels are converted and written. For example, 8190
                            // available bytes at 4 per pixel give 8188 usable, and the last 2
                            // bytes move to the front of the buffer for the next receive.
                            usable = available - available % bytesPerPixel;
                            var position = 0;
                            while (position < usable)
                            {
                                var red = buffer[position + redIndex];
                                var blue = buffer[position + blueIndex];
                                var green = buffer[position + greenIndex];
                                byte alpha;
                                // When the alpha byte shares its position with a colour channel,
                                // the pixel has no separate alpha and is made opaque. A zero alpha
                                // is likewise forced to 255.
                                if (alphaIndex == redIndex || alphaIndex == blueIndex || alphaIndex == greenIndex)
                                {
                                    alpha = 255;
                                }
                                else
                                {
                                    alpha = header.AlphaLength != 0 ? buffer[position + alphaIndex] : (byte) 255;
                                    if (alpha == 0)
                                    {
                                        alpha = 255;
                                    }
                                }
                                // The pixel is rewritten in place in the byte order the 32bpp
                                // bitmap expects, so the complete pixels of the chunk can be
                                // copied with one Write.
                                buffer[position] = green;
                                buffer[position + 1] = blue;
                                buffer[position + 2] = red;
                                buffer[position + 3] = alpha;
                                position += bytesPerPixel;
                            }
                        }
                        stream.Write(buffer, 0, usable);
                        pending = available - usable;
                        Buffer.BlockCopy(buffer, usable, buffer, 0, pending);
                    }
                    else
                    {
                        // A receive of zero bytes means the server closed the connection, so
                        // copying stops with whatever has arrived.
                        break;
                    }
                }
                // The bits must be unlocked before the bitmap is returned and used elsewhere.
                bitmap.UnlockBits(bitmapData);
                break;
            }
            if (socket != null)
            {
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            return bitmap;
        }

        private static bool IsChannelInPixel(int offset, int bytesPerPixel)
        {
            // Offsets are in bits. For example, an offset of 24 with 4-byte pixels is byte 3 and
            // passes, while 32 is byte 4 and fails; a negative offset always fails.
            return offset >= 0 && offset / 8 < bytesPerPixel;
        }

        private bool SelectDevice(Socket socket, string serialNumber)
        {
            // With a null or empty serial, nothing is sent and the method returns false.
            if (!string.IsNullOrEmpty(serialNumber))
            {
                // host:transport: switches this connection to the named device, so later requests
                // on the same socket go to it.
                var command = new StringBuilder().Append("host:transport:").Append(serialNumber).ToString();
                var request = FormatRequest(command);
                var sent = WriteFully(socket, request);
                if (sent)
                {
                    return ReadOkay(socket);
                }
            }
            return false;
        }

        private Socket ConnectToDevice(string serialNumber)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveBufferSize = 0x80000;
            socket.NoDelay = true;
            socket.SendTimeout = _timeout;
            socket.ReceiveTimeout = _timeout;

            // Connection errors are rethrown, so they reach the caller as exceptions rather than a
            // null result.
            try
            {
                socket.Connect("127.0.0.1", AdbPort);
                var selected = SelectDevice(socket, serialNumber);
            }
            catch
            {
                throw;
            }
            return socket;
        }

        private byte[] FormatRequest(string command)
        {
            // The length is counted in UTF-8 bytes, not characters, and written as four uppercase
            // hex digits. For example, a 20-byte command becomes 0014 followed by the command.
            int length = Encoding.UTF8.GetBytes(command).Length;
            var request = string.Format("{0:X4}{1}", length, command);
            return Encoding.UTF8.GetBytes(request);
        }

        private bool ReadOkay(Socket socket)
        {
            var reply = new byte[4];
            var ok = ReadFully(socket, reply);
            if (ok)
            {
                // The server answers a request with four ASCII bytes, and anything other than OKAY
                // counts as failure.
                var status = Encoding.ASCII.GetString(reply);
                ok = status == "OKAY";
            }
            return ok;
        }

        private bool ReadFully(Socket socket, byte[] data)
        {
            return ReadFully(socket, data, -1);
        }

        private bool ReadFully(
            Socket socket, byte[] data,
            int length)
        {
            var offset = 0;
            // A length of -1 means the whole array.
            var count = length != -1 ? length : data.Length;

            try
            {
                while (offset < count)
                {
                    var received = socket.Receive(data, offset, count - offset, SocketFlags.None);
                    // Zero means the peer closed the socket: the loop stops and the method still
                    // returns true, so only an exception yields false.
                    if (received <= 0)
                    {
                        break;
                    }
                    offset += received;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool WriteFully(Socket socket, byte[] data)
        {
            return WriteFully(socket, data, -1);
        }

        private bool WriteFully(
            Socket socket, byte[] data, int length)
        {
            var offset = 0;
            var count = length != -1 ? length : data.Length;

            try
            {
                while (offset < count)
                {
                    var sent = socket.Send(data, offset, count - offset, SocketFlags.None);
                    // As with reading, only an exception from Send makes this return false.
                    if (sent <= 0)
                    {
                        break;
                    }
                    offset += sent;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Holds the parsed framebuffer header. For version 16 the channel layout is fixed at 16
        /// bits per pixel, and only size, width and height come from the data.
        /// </summary>
        private class FramebufferHeader
        {
            internal int Version;
            internal int BitsPerPixel;
            internal int DataSize;
            internal int Width;
            internal int Height;
            internal int RedOffset;
            internal int RedLength;
            internal int GreenOffset;
            private int GreenLength;
            internal int BlueOffset;
            private int BlueLength;
            internal int AlphaOffset;
            internal int AlphaLength; 

            internal int GetHeaderLength(int version)
            {
                if (version != 16)
                {
                    if (version != 1)
                    {
                        return 0;
                    }
                    return 12;
                }
                return 3;
            }

            internal bool ParseHeader(int version, byte[] data)
            {
                Version = version;
                var offset = 0;
                if (Version == 16)
                {
                    BitsPerPixel = 16;
                    DataSize = BitConverter.ToInt32(data, offset);
                    Width = BitConverter.ToInt32(data, offset += 4);
                    Height = BitConverter.ToInt32(data, offset += 4);
                    RedOffset = 11;
                    RedLength = 5;
                    BlueOffset = 5;
                    BlueLength = 6;
                    GreenOffset = 0;
                    GreenLength = 5;
                    AlphaOffset = 0;
                    AlphaLength = 0;
                }
                else if (Version == 1)
                {
                    // Version 1 sends twelve integers in this order: bits per pixel, data size,
                    // width and height, then offset and length for red, green, blue and alpha.
                    BitsPerPixel = BitConverter.ToInt32(data, offset);
                    DataSize = BitConverter.ToInt32(data, offset += 4);
                    Width = BitConverter.ToInt32(data, offset += 4);
                    Height = BitConverter.ToInt32(data, offset += 4);
                    RedOffset = BitConverter.ToInt32(data, offset += 4);
                    RedLength = BitConverter.ToInt32(data, offset += 4);
                    GreenOffset = BitConverter.ToInt32(data, offset += 4);
                    GreenLength = BitConverter.ToInt32(data, offset += 4);
                    BlueOffset = BitConverter.ToInt32(data, offset += 4);
                    BlueLength = BitConverter.ToInt32(data, offset += 4);
                    AlphaOffset = BitConverter.ToInt32(data, offset += 4);
                    AlphaLength = BitConverter.ToInt32(data, offset += 4);
                }
                else
                {
                    return false;
                }
                return true;
            }
        }
    }
}
