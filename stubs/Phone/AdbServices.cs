// Stand-in for the services an Android phone's adbd offers on an adb stream: `shell:`/`exec:`
// (the am, pm and few file commands the program and `adb install` run), `sync:` (adb push/pull and
// the push of `adb install`: STAT, LIST, SEND/DATA/DONE, RECV, QUIT) and `tcp:N` (what
// `adb forward` opens: the daemon's command port and its file ports, served in this process).
using System;
using System.IO;
using System.Text;

namespace StandInPhone
{
    static class AdbServices
    {
        public static void Serve(Phone phone, AdbStream s, string dest)
        {
            if (dest.StartsWith("shell:") || dest.StartsWith("exec:"))
            {
                string cmd = dest.Substring(dest.IndexOf(':') + 1);
                s.Accept();
                if (cmd.Trim().Length == 0)
                {
                    InteractiveShell(phone, s);
                    return;
                }
                byte[] output = Encoding.UTF8.GetBytes(phone.Shell.Run(cmd));
                s.Write(output, 0, output.Length);
                return;
            }
            if (dest.StartsWith("sync:"))
            {
                s.Accept();
                Sync(phone, s);
                return;
            }
            if (dest.StartsWith("tcp:"))
            {
                string rest = dest.Substring(4);
                int colon = rest.IndexOf(':');
                if (colon >= 0) rest = rest.Substring(0, colon);
                int port;
                Action<Stream> handler = int.TryParse(rest, out port) ? phone.Daemon.OpenPort(port) : null;
                if (handler == null)
                {
                    Log.Write("adb: nothing listens on tcp:" + rest);
                    return; // refused: the stream is closed without OKAY
                }
                s.Accept();
                handler(s);
                return;
            }
            Log.Write("adb: service not offered: " + dest);
        }

        /// <summary>`adb shell` with no command: one command per line, no prompt.</summary>
        static void InteractiveShell(Phone phone, AdbStream s)
        {
            var reader = new StreamReader(s, new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.TrimEnd('\r');
                if (line.Trim() == "exit") break;
                byte[] output = Encoding.UTF8.GetBytes(phone.Shell.Run(line));
                s.Write(output, 0, output.Length);
            }
        }

        static void Sync(Phone phone, AdbStream s)
        {
            byte[] head = new byte[8];
            while (AdbDevice.ReadFull(s, head, 8))
            {
                string id = Encoding.ASCII.GetString(head, 0, 4);
                int len = BitConverter.ToInt32(head, 4);
                if (id == "QUIT") return;
                byte[] arg = new byte[len];
                if (!AdbDevice.ReadFull(s, arg, len)) return;
                string path = Encoding.UTF8.GetString(arg);
                switch (id)
                {
                    case "STAT":
                        {
                            string local = phone.Store.Local(path);
                            uint mode = 0, size = 0, time = 0;
                            if (Directory.Exists(local)) { mode = 0x41ED; time = UnixTime(Directory.GetLastWriteTimeUtc(local)); }
                            else if (File.Exists(local))
                            {
                                var fi = new FileInfo(local);
                                mode = 0x81A4; size = (uint)fi.Length; time = UnixTime(fi.LastWriteTimeUtc);
                            }
                            WriteRecord(s, "STAT", mode, size, time);
                            break;
                        }
                    case "LIST":
                        {
                            string local = phone.Store.Local(path);
                            if (Directory.Exists(local))
                            {
                                // The listing here leaves out the . and .. entries, while adbd
                                // reads the directory with readdir and sends them as DENT records
                                // like any other entry.
                                foreach (string e in Directory.GetFileSystemEntries(local))
                                {
                                    bool dir = Directory.Exists(e);
                                    byte[] name = Encoding.UTF8.GetBytes(Path.GetFileName(e));
                                    uint size = dir ? 0 : (uint)new FileInfo(e).Length;
                                    WriteRecord(s, "DENT", dir ? 0x41EDu : 0x81A4u, size, UnixTime(File.GetLastWriteTimeUtc(e)), (uint)name.Length);
                                    s.Write(name, 0, name.Length);
                                }
                            }
                            WriteRecord(s, "DONE", 0, 0, 0, 0);
                            break;
                        }
                    case "SEND":
                        {
                            int comma = path.LastIndexOf(',');
                            // The mode after the last comma is dropped, so the written file gets
                            // no permissions from it, unlike adbd, which applies that mode to the
                            // file it creates.
                            string devPath = comma >= 0 ? path.Substring(0, comma) : path;
                            string local = phone.Store.Local(devPath);
                            string tmp = local + ".part";
                            string error = null;
                            try
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(local));
                                using (var fs = File.Create(tmp))
                                {
                                    while (true)
                                    {
                                        if (!AdbDevice.ReadFull(s, head, 8)) return;
                                        string did = Encoding.ASCII.GetString(head, 0, 4);
                                        int dlen = BitConverter.ToInt32(head, 4);
                                        // The length field of DONE carries the file's modification
                                        // time, which this stub ignores; adbd sets the written
                                        // file's time from it.
                                        if (did == "DONE") break;
                                        if (did != "DATA") { error = "unexpected " + did; return; }
                                        byte[] data = new byte[dlen];
                                        if (!AdbDevice.ReadFull(s, data, dlen)) return;
                                        fs.Write(data, 0, dlen);
                                    }
                                }
                                if (File.Exists(local)) File.Delete(local);
                                File.Move(tmp, local);
                                phone.Store.FileChanged(devPath);
                            }
                            catch (Exception ex) { error = ex.Message; }
                            if (error == null) WriteRecord(s, "OKAY", 0);
                            else WriteFail(s, error);
                            break;
                        }
                    case "RECV":
                        {
                            string local = phone.Store.Local(path);
                            if (!File.Exists(local)) { WriteFail(s, "remote object '" + path + "' does not exist"); break; }
                            using (var fs = File.OpenRead(local))
                            {
                                byte[] buf = new byte[64 * 1024];
                                int n;
                                while ((n = fs.Read(buf, 0, buf.Length)) > 0)
                                {
                                    WriteRecord(s, "DATA", (uint)n);
                                    s.Write(buf, 0, n);
                                }
                            }
                            WriteRecord(s, "DONE", 0);
                            break;
                        }
                    default:
                        WriteFail(s, "unknown sync request " + id);
                        return;
                }
            }
        }

        static void WriteRecord(Stream s, string id, params uint[] values)
        {
            byte[] rec = new byte[4 + 4 * values.Length];
            Encoding.ASCII.GetBytes(id).CopyTo(rec, 0);
            for (int i = 0; i < values.Length; i++) BitConverter.GetBytes(values[i]).CopyTo(rec, 4 + 4 * i);
            s.Write(rec, 0, rec.Length);
        }

        static void WriteFail(Stream s, string message)
        {
            byte[] msg = Encoding.UTF8.GetBytes(message);
            WriteRecord(s, "FAIL", (uint)msg.Length);
            s.Write(msg, 0, msg.Length);
        }

        static uint UnixTime(DateTime utc)
        {
            return (uint)Math.Max(0, (utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
        }
    }
}
