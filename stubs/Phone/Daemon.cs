// Stand-in for the on-phone daemon app (package com.syromex.mobilego) that the program installs
// and starts with `am start`: its XML stream protocol on tcp:7767 (one document per connection,
// root <session>, then <iq>/<msg> packets; iq get/set with paging) and its file channel on the
// ports it grants (24-byte DataHeader, see FileChannel.cs). Reached through `adb forward`, which
// opens tcp:N on this phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace StandInPhone
{
    partial class Daemon
    {
        public const int CommandPort = 7767;
        public const int DefaultFilePort = 7768;

        readonly Phone phone;
        volatile bool running;
        readonly List<Stream> sessions = new List<Stream>();
        readonly HashSet<int> boundPorts = new HashSet<int>();

        public Daemon(Phone phone)
        {
            this.phone = phone;
        }

        Store Store => phone.Store;

        public void Start()
        {
            if (!running) Log.Write("daemon started");
            running = true;
        }

        public void Stop()
        {
            if (running) Log.Write("daemon stopped");
            running = false;
            List<Stream> open;
            lock (sessions) { open = new List<Stream>(sessions); sessions.Clear(); }
            foreach (var s in open) { try { s.Close(); } catch { } }
            lock (boundPorts) boundPorts.Clear();
        }

        /// <summary>What serves a connection to tcp:PORT on the phone; null when nothing listens there.</summary>
        public Action<Stream> OpenPort(int port)
        {
            if (!running) return null;
            if (port == CommandPort) return RunSession;
            lock (boundPorts)
                if (boundPorts.Contains(port)) return s => ServeFileChannel(port, s);
            return null;
        }

        #region Session

        void RunSession(Stream stream)
        {
            lock (sessions) sessions.Add(stream);
            var writer = new StreamWriter(stream, new UTF8Encoding(false));
            object writeLock = new object();
            Action<string> send = text =>
            {
                lock (writeLock) { writer.Write(text); writer.Flush(); }
            };
            try
            {
                var reader = new XmlTextReader(stream)
                {
                    XmlResolver = null, DtdProcessing = DtdProcessing.Ignore, WhitespaceHandling = WhitespaceHandling.None, Normalization = false
                };
                bool inSession = false;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && !inSession)
                    {
                        if (reader.Name != "session") { Log.Write("daemon: no session element, closing"); return; }
                        Log.Write("daemon: session " + reader.GetAttribute("connectmode") + " from " + reader.GetAttribute("product"));
                        send("<session>");
                        inSession = true;
                        if (reader.IsEmptyElement) break;
                    }
                    else if (reader.NodeType == XmlNodeType.Element)
                    {
                        XmlElement packet = ReadPacket(reader);
                        if (packet == null) break;
                        foreach (string reply in Handle(packet, send)) send(reply);
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == 0)
                    {
                        break;
                    }
                }
                if (inSession) send("</session>");
            }
            catch (Exception ex)
            {
                // A program that goes without </session> ends the document early: that is a drop, not a fault.
                if (ex is XmlException && ex.Message.Contains("end of file")) Log.Write("daemon: session dropped without </session>");
                else if (!(ex is IOException || ex is ObjectDisposedException)) Log.Write("daemon session: " + ex.Message);
            }
            finally
            {
                lock (sessions) sessions.Remove(stream);
                Log.Write("daemon: session closed");
            }
        }

        /// <summary>
        /// Builds one packet from the stream. It returns on the packet's end tag without reading
        /// further, since the next packet may not have been sent yet.
        /// </summary>
        static XmlElement ReadPacket(XmlTextReader reader)
        {
            var doc = new XmlDocument();
            XmlNode parent = doc;
            int depth = 0;
            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            XmlElement e = doc.CreateElement(reader.Name);
                            bool empty = reader.IsEmptyElement;
                            while (reader.MoveToNextAttribute()) e.SetAttribute(reader.Name, reader.Value);
                            parent.AppendChild(e);
                            if (empty) { if (depth == 0) return e; }
                            else { parent = e; depth++; }
                            break;
                        }
                    case XmlNodeType.EndElement:
                        depth--;
                        if (depth == 0) return (XmlElement)parent;
                        parent = parent.ParentNode;
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace:
                        parent.AppendChild(doc.CreateTextNode(reader.Value));
                        break;
                }
            } while (reader.Read());
            return null;
        }

        IEnumerable<string> Handle(XmlElement packet, Action<string> send)
        {
            string id = packet.GetAttribute("id");
            if (packet.Name == "msg") return new[] { HandleMsg(packet) };
            if (packet.Name != "iq") return new string[0];
            XmlElement query = packet["query"];
            string ns = query == null ? "" : query.GetAttribute("ns");
            var reply = new Reply(ns, query == null ? null : query.GetAttribute("param"));
            try
            {
                lock (Store.Sync) Dispatch(packet.GetAttribute("type"), ns, query, reply);
            }
            catch (Exception ex)
            {
                Log.Write("daemon: " + ns + ": " + ex);
                reply.Fail(500, "Exception:" + ex.Message);
            }
            Log.Write("daemon: iq " + packet.GetAttribute("type") + " " + ns + " " + (Store.Text(query, "action") ?? "")
                + (reply.ErrorCode != 0 ? " -> error " + reply.ErrorText : " -> " + reply.Items.Count + " item(s)"));
            return reply.Render(id);
        }

        /// <summary>An iq reply: its items, paged when the request carried a param.</summary>
        class Reply
        {
            readonly string ns;
            readonly int pageSize;
            readonly bool paged;
            public readonly XmlDocument Doc = new XmlDocument();
            public readonly List<XmlElement> Items = new List<XmlElement>();
            public int ErrorCode;
            public string ErrorText;

            public Reply(string ns, string param)
            {
                this.ns = ns;
                if (!string.IsNullOrEmpty(param))
                {
                    paged = true;
                    try
                    {
                        string[] parts = param.Split('|');
                        pageSize = parts.Length > 1 ? Convert.ToInt32(parts[parts.Length - 1], 16) : Convert.ToInt32(param, 16) & 0xFF;
                    }
                    catch (FormatException) { }
                    if (pageSize <= 0) pageSize = 100;
                }
            }

            public XmlElement Add(XmlElement stored)
            {
                var e = (XmlElement)Doc.ImportNode(stored, true);
                Items.Add(e);
                return e;
            }

            /// <summary>Adds &lt;name&gt;value&lt;/name&gt;, or &lt;name&gt; with child fields.</summary>
            public XmlElement Add(string name, string value = null, params string[] fields)
            {
                XmlElement e = Doc.CreateElement(name);
                if (value != null) e.InnerText = value;
                for (int i = 0; i + 1 < fields.Length; i += 2)
                    if (fields[i + 1] != null) Store.SetText(e, fields[i], fields[i + 1]);
                Items.Add(e);
                return e;
            }

            public void Fail(int code, string text)
            {
                ErrorCode = code;
                ErrorText = text;
            }

            public IEnumerable<string> Render(string id)
            {
                if (ErrorCode != 0)
                {
                    XmlElement iq = Iq(id, "error");
                    XmlElement error = (XmlElement)iq.AppendChild(Doc.CreateElement("error"));
                    error.SetAttribute("code", ErrorCode.ToString());
                    error.InnerText = ErrorText ?? "";
                    yield return iq.OuterXml;
                    yield break;
                }
                int count = paged ? Math.Max(1, (Items.Count + pageSize - 1) / pageSize) : 1;
                for (int page = 0; page < count; page++)
                {
                    XmlElement iq = Iq(id, "response");
                    XmlElement response = (XmlElement)iq.AppendChild(Doc.CreateElement("response"));
                    response.SetAttribute("ns", ns);
                    if (paged) response.SetAttribute("param", string.Format("{0:x}|{1:x}|{2:x}|{3:x}", Items.Count, page, count, pageSize));
                    int first = paged ? page * pageSize : 0;
                    int last = paged ? Math.Min(Items.Count, first + pageSize) : Items.Count;
                    for (int i = first; i < last; i++) response.AppendChild(Items[i]);
                    yield return iq.OuterXml;
                }
            }

            XmlElement Iq(string id, string type)
            {
                XmlElement iq = Doc.CreateElement("iq");
                iq.SetAttribute("type", type);
                iq.SetAttribute("id", id);
                return iq;
            }
        }

        #endregion

        #region Helpers

        /// <summary>A stored copy of an element the program sent: without its change marks.</summary>
        static XmlElement Clean(XmlElement e, XmlDocument into)
        {
            var copy = (XmlElement)into.ImportNode(e, true);
            foreach (XmlElement x in copy.SelectNodes("descendant-or-self::*"))
            {
                x.RemoveAttribute("oldid");
                x.RemoveAttribute("state");
            }
            return copy;
        }

        /// <summary>Copies the fields the program sent over the stored ones (an empty field clears it).</summary>
        static void Merge(XmlElement stored, XmlElement incoming, params string[] skip)
        {
            foreach (XmlElement f in Store.Children(incoming, null))
            {
                if (Array.IndexOf(skip, f.Name) >= 0) continue;
                XmlElement old = stored[f.Name];
                bool keep = f.HasChildNodes || f.HasAttributes;
                if (old != null && keep) stored.ReplaceChild(Clean(f, stored.OwnerDocument), old);
                else if (old != null) stored.RemoveChild(old);
                else if (keep) stored.AppendChild(Clean(f, stored.OwnerDocument));
            }
        }

        static string Action(XmlElement query) => Store.Text(query, "action") ?? "";

        #endregion
    }
}
