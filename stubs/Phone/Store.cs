// Stand-in for an Android phone's storage and content providers: the phone's folder
// (stubs/phones/NAME/) holds its content in the daemon's own XML element forms (device.xml,
// apps.xml, contacts.xml, contactgroups.xml, sms.xml, calllog.xml, media.xml) and as files
// (sdcard/ is the phone's /sdcard, apps/ its /data/app, fs/ every other path). What the program
// sends is written back there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace StandInPhone
{
    class Store
    {
        public readonly string Root;
        public readonly object Sync = new object();
        readonly Dictionary<string, XmlDocument> docs = new Dictionary<string, XmlDocument>();

        static readonly string[] SdcardAliases = { "/sdcard", "/mnt/sdcard", "/storage/emulated/0", "/storage/emulated/legacy", "/storage/sdcard0", "/storage/self/primary" };
        public const string SdcardPath = "/sdcard";
        public const string AppDir = "/data/app";

        public Store(string root)
        {
            Root = Path.GetFullPath(root);
            Directory.CreateDirectory(Path.Combine(Root, "sdcard"));
            Directory.CreateDirectory(Path.Combine(Root, "apps"));
        }

        #region XML files

        /// <summary>The root element of one content file (created empty when missing).</summary>
        public XmlElement Doc(string file, string rootName)
        {
            lock (Sync)
            {
                XmlDocument doc;
                if (!docs.TryGetValue(file, out doc))
                {
                    doc = new XmlDocument { XmlResolver = null, PreserveWhitespace = false };
                    string path = Path.Combine(Root, file);
                    if (File.Exists(path)) doc.Load(path);
                    else
                    {
                        doc.AppendChild(doc.CreateComment(" Stand-in phone: " + rootName + " (" + Stands(file) + "), kept by the stand-in phone. "));
                        doc.AppendChild(doc.CreateElement(rootName));
                    }
                    docs[file] = doc;
                }
                return doc.DocumentElement;
            }
        }

        static string Stands(string file)
        {
            switch (file)
            {
                case "media.xml": return "the media store, kept in step with sdcard/";
                case "apps.xml": return "the package manager";
                case "sms.xml": return "the SMS provider";
                case "calllog.xml": return "the call log provider";
                case "contacts.xml": case "contactgroups.xml": return "the contacts provider";
                default: return "the phone's settings";
            }
        }

        public void Save(string file)
        {
            lock (Sync)
            {
                XmlDocument doc;
                if (!docs.TryGetValue(file, out doc)) return;
                var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
                string path = Path.Combine(Root, file);
                using (var w = XmlWriter.Create(path + ".tmp", settings)) doc.Save(w);
                if (File.Exists(path)) File.Delete(path);
                File.Move(path + ".tmp", path);
            }
        }

        public static IEnumerable<XmlElement> Children(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => name == null || e.Name == name).ToList();
        }

        public static XmlElement ById(XmlElement parent, string name, string id)
        {
            return Children(parent, name).FirstOrDefault(e => e.GetAttribute("id") == id);
        }

        public static int NextId(XmlElement parent, string name)
        {
            int max = 0;
            foreach (XmlElement e in parent.GetElementsByTagName(name))
            {
                int v;
                if (int.TryParse(e.GetAttribute("id"), out v) && v > max) max = v;
            }
            return max + 1;
        }

        public static string Text(XmlElement e, string child)
        {
            var c = e == null ? null : e[child];
            return c == null ? null : c.InnerText;
        }

        public static long Long(XmlElement e, string child)
        {
            long v;
            return long.TryParse(Text(e, child), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        public static void SetText(XmlElement e, string child, string value)
        {
            var c = e[child];
            if (value == null) { if (c != null) e.RemoveChild(c); return; }
            if (c == null) c = (XmlElement)e.AppendChild(e.OwnerDocument.CreateElement(child));
            c.InnerText = value;
        }

        #endregion

        #region Paths

        /// <summary>Maps a path on the phone to the file in the phone's folder.</summary>
        public string Local(string devicePath)
        {
            string p = (devicePath ?? "").Replace('\\', '/');
            if (!p.StartsWith("/")) p = SdcardPath + "/" + p;
            var parts = new List<string>();
            foreach (string seg in p.Split('/'))
            {
                if (seg == "" || seg == ".") continue;
                if (seg == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); continue; }
                parts.Add(seg);
            }
            p = "/" + string.Join("/", parts);
            foreach (string alias in SdcardAliases)
                if (p == alias || p.StartsWith(alias + "/"))
                    return Join("sdcard", p.Substring(alias.Length));
            if (p == AppDir || p.StartsWith(AppDir + "/"))
                return Join("apps", p.Substring(AppDir.Length));
            return Join("fs", p);
        }

        string Join(string top, string rest)
        {
            string path = Path.Combine(Root, top);
            foreach (string seg in rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                path = Path.Combine(path, seg);
            return path;
        }

        /// <summary>Maps a file in the phone's folder back to its path on the phone.</summary>
        public string DevicePath(string local)
        {
            string rel = local.Substring(Root.Length).Replace('\\', '/').TrimStart('/');
            if (rel == "sdcard" || rel.StartsWith("sdcard/")) return SdcardPath + rel.Substring(6);
            if (rel == "apps" || rel.StartsWith("apps/")) return AppDir + rel.Substring(4);
            if (rel.StartsWith("fs/")) return rel.Substring(2);
            return "/" + rel;
        }

        /// <summary>Called after a file was written by adb push or the file channel.</summary>
        public void FileChanged(string devicePath)
        {
            // Media lists are rebuilt from the sdcard folder whenever they are asked for.
        }

        public static long DirSize(string dir)
        {
            if (!Directory.Exists(dir)) return 0;
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
        }

        #endregion

        #region Media store

        public static readonly string[] ImageExt = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        public static readonly string[] AudioExt = { ".mp3", ".wav", ".ogg", ".m4a", ".aac", ".flac", ".amr", ".wma", ".mid" };
        public static readonly string[] VideoExt = { ".mp4", ".3gp", ".mkv", ".avi", ".webm", ".mov", ".m4v" };

        public static string MediaKind(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ImageExt.Contains(ext)) return "image";
            if (AudioExt.Contains(ext)) return "audio";
            if (VideoExt.Contains(ext)) return "video";
            return null;
        }

        /// <summary>
        /// Brings media.xml in step with the sdcard folder, as Android's media scanner does: files
        /// that appeared get an entry with a new id, entries whose file is gone are dropped.
        /// </summary>
        public XmlElement Media()
        {
            lock (Sync)
            {
                XmlElement media = Doc("media.xml", "media");
                bool changed = false;
                var known = new HashSet<string>();
                foreach (XmlElement e in Children(media, null))
                {
                    if (e.Name == "playlist") continue;
                    string path = Text(e, "path");
                    if (path == null || !File.Exists(Local(path))) { media.RemoveChild(e); changed = true; }
                    else known.Add(path);
                }
                string sd = Path.Combine(Root, "sdcard");
                // Every media file under sdcard/ gets an entry, even in folders holding a .nomedia
                // file, which Android's media scanner leaves out of the media store.
                foreach (string f in Directory.GetFiles(sd, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string kind = MediaKind(f);
                    if (kind == null || f.EndsWith(".part")) continue;
                    string dev = DevicePath(f);
                    if (known.Contains(dev)) continue;
                    media.AppendChild(NewMediaEntry(media, kind, f, dev));
                    changed = true;
                }
                if (changed) Save("media.xml");
                return media;
            }
        }

        public XmlElement FindMedia(string devicePath)
        {
            string local = Local(devicePath);
            return Children(Media(), null).FirstOrDefault(e => e.Name != "playlist" && Local(Text(e, "path")) == local);
        }

        XmlElement NewMediaEntry(XmlElement media, string kind, string local, string dev)
        {
            XmlDocument doc = media.OwnerDocument;
            var fi = new FileInfo(local);
            XmlElement e = doc.CreateElement(kind);
            int id = 1;
            foreach (XmlElement other in Children(media, null))
                if (other.Name != "playlist") id = Math.Max(id, (int)Math.Min(int.MaxValue, long.Parse("0" + other.GetAttribute("id"))) + 1);
            e.SetAttribute("id", id.ToString());
            long secs = (long)(fi.LastWriteTimeUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            string dir = dev.Substring(0, dev.LastIndexOf('/'));
            // Tags, duration and video size come only from ffprobe on the computer; when it is
            // missing or fails, audio falls back to the file name, the folder name as album and an
            // artist of <unknown>, with no duration, whereas Android reads these from the file
            // itself.
            Dictionary<string, string> probe = kind == "image" ? new Dictionary<string, string>() : Probe(local);
            string v;
            SetText(e, "name", Path.GetFileNameWithoutExtension(fi.Name));
            SetText(e, "path", dev);
            SetText(e, "size", fi.Length.ToString());
            if (kind != "image" && probe.TryGetValue("duration", out v))
            {
                double d;
                if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    SetText(e, "duration", ((long)(d * 1000)).ToString());
            }
            if (kind == "audio")
            {
                SetText(e, "name", probe.TryGetValue("title", out v) ? v : Path.GetFileNameWithoutExtension(local));
                Category(e, "album", probe.TryGetValue("album", out v) ? v : Path.GetFileName(dir));
                Category(e, "artist", probe.TryGetValue("artist", out v) ? v : "<unknown>");
                Category(e, "genre", probe.TryGetValue("genre", out v) ? v : null);
                int year;
                if (probe.TryGetValue("date", out v) && v.Length >= 4 && int.TryParse(v.Substring(0, 4), out year))
                    SetText(e, "year", year.ToString());
            }
            else
            {
                XmlElement folder = doc.CreateElement("folder");
                folder.SetAttribute("id", BucketId(dir).ToString());
                folder.InnerText = Path.GetFileName(dir);
                e.AppendChild(folder);
                // Images are never probed and always get an orientation of Up, where Android's
                // media store takes the orientation from the image's own data.
                if (kind == "image") SetText(e, "orientation", "Up");
                else if (probe.TryGetValue("width", out v)) SetText(e, "resolution", v + "x" + probe["height"]);
            }
            SetText(e, "addtime", secs.ToString());
            SetText(e, "lastmodified", secs.ToString());
            return e;
        }

        static void Category(XmlElement e, string name, string value)
        {
            if (value == null) return;
            XmlElement c = e.OwnerDocument.CreateElement(name);
            c.SetAttribute("id", Math.Abs(JavaHash(value.ToLowerInvariant()) % 100000).ToString());
            c.InnerText = value;
            e.AppendChild(c);
        }

        /// <summary>Android's bucket id: the hash of the lower-cased folder path.</summary>
        public static int BucketId(string dir)
        {
            return JavaHash(dir.ToLowerInvariant());
        }

        static int JavaHash(string s)
        {
            int h = 0;
            foreach (char c in s) h = unchecked(31 * h + c);
            return h;
        }

        /// <summary>Duration, size and tags of an audio or video file, read by ffprobe when present.</summary>
        public static Dictionary<string, string> Probe(string file)
        {
            var result = new Dictionary<string, string>();
            try
            {
                var psi = new ProcessStartInfo("ffprobe",
                    "-v quiet -show_entries format=duration:format_tags=title,album,artist,genre,date:stream=width,height -of default=nw=1 \"" + file + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                using (var p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(10000);
                    foreach (string line in output.Split('\n'))
                    {
                        int eq = line.IndexOf('=');
                        if (eq <= 0) continue;
                        string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                        if (key.StartsWith("tag:")) key = key.Substring(4);
                        string val = line.Substring(eq + 1).Trim();
                        if (val.Length > 0 && val != "N/A" && !result.ContainsKey(key)) result[key] = val;
                    }
                }
            }
            catch (Exception) { }
            return result;
        }

        #endregion
    }
}
