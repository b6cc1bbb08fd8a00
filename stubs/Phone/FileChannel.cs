// Stand-in for the on-phone daemon's file channel: after an iq `filestream` read/create/write/
// thumbnail (or the old `file` read/write) names a granted port, the program's next connection to
// that port carries the file. New protocol: 24-byte little-endian DataHeader (int32 id, int32 type,
// int64 size, int64 offset whose low 4 bytes are the int32 code); WriteRequest 1, ReadRequest 2,
// FlushRequest 3, WriteResponse 4, ReadResponse 5, FlushResponse 6, CloseRequest 7.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace StandInPhone
{
    partial class Daemon
    {
        const int WriteRequest = 1, ReadRequest = 2, FlushRequest = 3, WriteResponse = 4, ReadResponse = 5, FlushResponse = 6, CloseRequest = 7;
        const int NotEnoughSpace = 21, FileTooLarge = 22;

        /// <summary>A file opened by an iq, waiting for the program's connection to its port.</summary>
        class OpenedFile
        {
            public string Action;     // read, create, write, thumbnail
            public bool OldProtocol;  // the `file` namespace: raw bytes, no headers
            public string DevicePath, Local;
            public long Length;
            public byte[] Content;    // a thumbnail's bytes
        }

        readonly Dictionary<int, Queue<OpenedFile>> opened = new Dictionary<int, Queue<OpenedFile>>();

        void OpenFile(string ns, string action, XmlElement q, string path, string local, Reply r)
        {
            int port = (int)Store.Long(q, "port");
            if (port == 0) port = DefaultFilePort;
            var f = new OpenedFile { Action = action, OldProtocol = ns == "file", DevicePath = path, Local = local };
            switch (action)
            {
                case "read":
                    if (!File.Exists(local)) { r.Fail(2, "Exception:no such file " + path); return; }
                    f.Length = new FileInfo(local).Length;
                    break;
                case "create":
                case "write":
                    {
                        long length = Store.Long(q, "length");
                        if (length > SdAvailable()) { r.Fail(NotEnoughSpace, "Exception:not enough space"); return; }
                        Directory.CreateDirectory(Path.GetDirectoryName(local));
                        if (action == "create" || !File.Exists(local)) File.WriteAllBytes(local, new byte[0]);
                        f.Length = action == "write" && f.OldProtocol ? length : new FileInfo(local).Length;
                        break;
                    }
                case "thumbnail":
                    f.Content = Thumbnail(q, path, local);
                    if (f.Content == null) { r.Fail(2, "Exception:no thumbnail for " + path); return; }
                    f.Length = f.Content.Length;
                    break;
            }
            lock (boundPorts) boundPorts.Add(port);
            lock (opened)
            {
                Queue<OpenedFile> queue;
                if (!opened.TryGetValue(port, out queue)) opened[port] = queue = new Queue<OpenedFile>();
                queue.Enqueue(f);
                Monitor.PulseAll(opened);
            }
            r.Add("length", f.Length.ToString());
            r.Add("port", port.ToString());
        }

        void ServeFileChannel(int port, Stream s)
        {
            OpenedFile f = null;
            lock (opened)
            {
                DateTime until = DateTime.UtcNow.AddSeconds(10);
                Queue<OpenedFile> queue;
                while (!(opened.TryGetValue(port, out queue) && queue.Count > 0) && DateTime.UtcNow < until)
                    Monitor.Wait(opened, 500);
                if (queue != null && queue.Count > 0) f = queue.Dequeue();
            }
            if (f == null) { Log.Write("file channel: nothing opened for port " + port); return; }
            Log.Write("file channel: " + f.Action + " " + f.DevicePath);
            try
            {
                if (f.OldProtocol) ServeRaw(f, s);
                else ServeHeaders(f, s);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                Log.Write("file channel: " + ex.Message);
            }
            finally
            {
                s.Flush();
            }
        }

        /// <summary>Old protocol: a read pushes the whole file, a write takes bytes until the length or the end.</summary>
        void ServeRaw(OpenedFile f, Stream s)
        {
            if (f.Action == "read")
            {
                using (var fs = File.OpenRead(f.Local)) fs.CopyTo(s);
                return;
            }
            using (var fs = new FileStream(f.Local, FileMode.Create, FileAccess.Write))
                Copy(s, fs, f.Length > 0 ? f.Length : long.MaxValue);
        }

        void ServeHeaders(OpenedFile f, Stream s)
        {
            bool writing = f.Action == "create" || f.Action == "write";
            FileStream file = f.Content != null ? null
                : writing ? new FileStream(f.Local, FileMode.Open, FileAccess.ReadWrite)
                : new FileStream(f.Local, FileMode.Open, FileAccess.Read);
            Stream data = f.Content != null ? new MemoryStream(f.Content, false) : (Stream)file;
            try
            {
                byte[] head = new byte[24];
                bool first = true;
                while (true)
                {
                    int got = ReadUpTo(s, head, 24);
                    if (got == 0) break;
                    int id = BitConverter.ToInt32(head, 0);
                    int type = BitConverter.ToInt32(head, 4);
                    long size = BitConverter.ToInt64(head, 8);
                    long offset = BitConverter.ToInt64(head, 16);
                    if (got < 24 || type < WriteRequest || type > CloseRequest || size < 0)
                    {
                        // No header: a plain stream of the file's bytes (tolerated for writes only).
                        if (!writing || !first) { Log.Write("file channel: bad header"); break; }
                        Log.Write("file channel: no header, taking a raw stream");
                        file.SetLength(0);
                        file.Write(head, 0, got);
                        Copy(s, file, long.MaxValue);
                        break;
                    }
                    first = false;
                    switch (type)
                    {
                        case ReadRequest:
                            {
                                long n = Math.Max(0, Math.Min(size, data.Length - offset));
                                SendHeader(s, id, ReadResponse, n, 0);
                                data.Position = Math.Min(offset, data.Length);
                                Copy(data, s, n);
                                s.Flush();
                                break;
                            }
                        case WriteRequest:
                            {
                                if (!writing) { SendHeader(s, id, WriteResponse, 0, FileTooLarge); break; }
                                if (size - Math.Max(0, file.Length - offset) > SdAvailable()) { SendHeader(s, id, WriteResponse, 0, NotEnoughSpace); break; }
                                SendHeader(s, id, WriteResponse, size, 0);
                                s.Flush();
                                file.Position = offset;
                                if (Copy(s, file, size) < size) return;
                                break;
                            }
                        case FlushRequest:
                            if (file != null && writing) file.Flush();
                            SendHeader(s, id, FlushResponse, 0, 0);
                            s.Flush();
                            break;
                        case CloseRequest:
                            return;
                        default:
                            Log.Write("file channel: unexpected header type " + type);
                            return;
                    }
                }
            }
            finally
            {
                data.Dispose();
                if (writing) Store.FileChanged(f.DevicePath);
            }
        }

        static void SendHeader(Stream s, int id, int type, long size, int code)
        {
            byte[] head = new byte[24];
            BitConverter.GetBytes(id).CopyTo(head, 0);
            BitConverter.GetBytes(type).CopyTo(head, 4);
            BitConverter.GetBytes(size).CopyTo(head, 8);
            BitConverter.GetBytes((long)code).CopyTo(head, 16);
            s.Write(head, 0, 24);
        }

        static int ReadUpTo(Stream s, byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) break;
                got += n;
            }
            return got;
        }

        static long Copy(Stream from, Stream to, long count)
        {
            byte[] buf = new byte[64 * 1024];
            long done = 0;
            while (done < count)
            {
                int n = from.Read(buf, 0, (int)Math.Min(buf.Length, count - done));
                if (n <= 0) break;
                to.Write(buf, 0, n);
                done += n;
            }
            return done;
        }

        /// <summary>A JPEG thumbnail of an image or video (made by ffmpeg); an image as it is without ffmpeg.</summary>
        byte[] Thumbnail(XmlElement q, string path, string local)
        {
            string id = Store.Text(q, "mediaid");
            XmlElement media = Store.Media();
            XmlElement entry = Store.Children(media, null).FirstOrDefault(e => e.Name != "playlist" && e.GetAttribute("id") == id)
                ?? (path != null ? Store.FindMedia(path) : null);
            if (entry == null) return null;
            string file = Store.Local(Store.Text(entry, "path"));
            if (!File.Exists(file) || entry.Name == "audio") return null;
            int width = (int)Store.Long(q, "width");
            int height = (int)Store.Long(q, "height");
            string scale = width > 0 && height > 0 ? "scale=" + width + ":" + height + ":force_original_aspect_ratio=decrease"
                : "scale=96:-2";
            try
            {
                var psi = new ProcessStartInfo("ffmpeg", "-v quiet -i \"" + file + "\" -frames:v 1 -vf " + scale + " -f image2 -c:v mjpeg pipe:1")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
                using (var p = Process.Start(psi))
                using (var ms = new MemoryStream())
                {
                    p.StandardInput.Close();
                    p.StandardOutput.BaseStream.CopyTo(ms);
                    p.WaitForExit(20000);
                    if (ms.Length > 0) return ms.ToArray();
                }
            }
            catch (Exception) { }
            return entry.Name == "image" ? File.ReadAllBytes(file) : null;
        }
    }
}
