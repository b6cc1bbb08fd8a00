// Stand-in for the on-phone daemon's request handlers: the answer to each iq namespace the program
// asks (daemon, deviceinfo, storageinfo, account, contactgroup, contact, thread, sms, calllog, call,
// installedappinfo, image, audio, video, playlist, mediascanner, file, filestream, ftp, calendar,
// event) and to the sms msg, read from and written to the phone's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace StandInPhone
{
    partial class Daemon
    {
        static readonly string[] ContactLists = { "number", "email", "im", "groups", "address", "organization", "nickname", "website", "note", "date", "sip" };

        void Dispatch(string type, string ns, XmlElement q, Reply r)
        {
            bool set = type == "set";
            string action = Action(q);
            switch (ns)
            {
                case "daemon":
                    {
                        XmlElement app = phone.FindApp(Phone.DaemonPackage);
                        r.Add("daemon", null, "versionname", Store.Text(app, "versionname"), "versioncode", Store.Text(app, "versioncode"));
                        return;
                    }
                case "deviceinfo": DeviceInfo(action, r); return;
                case "storageinfo": StorageInfo(r); return;
                case "account":
                    foreach (XmlElement a in Store.Children(phone.Device, "account")) r.Add(a);
                    return;
                case "contactgroup": Groups(set, action, q, r); return;
                case "contact": Contacts(set, action, q, r); return;
                case "thread": Threads(set, action, q, r); return;
                case "sms": Sms(set, action, q, r); return;
                case "calllog": CallLog(set, action, q, r); return;
                case "call": return; // hangup: no call is going on
                case "installedappinfo": Apps(set, action, q, r); return;
                case "image":
                case "audio":
                case "video": Media(ns, set, action, q, r); return;
                case "playlist": Playlists(set, action, q, r); return;
                case "mediascanner": MediaScanner(q, r); return;
                case "file":
                case "filestream": Files(ns, action, q, r); return;
                case "ftp":
                    if (set) r.Fail(1, "Exception:ftp is not available on this phone");
                    else r.Add("ftp", null, "enabled", "0");
                    return;
                case "calendar":
                case "event":
                    // This phone keeps no calendars: an empty list, and nothing can be written.
                    if (set) r.Fail(1, "Exception:no calendar on this phone");
                    return;
                default:
                    r.Fail(404, "Exception:unknown namespace " + ns);
                    return;
            }
        }

        #region Device

        void DeviceInfo(string action, Reply r)
        {
            if (action == "root") { r.Add("deviceinfo", null, "myroot", "0"); return; }
            if (action == "length")
            {
                XmlElement info = r.Add("deviceinfo");
                XmlElement media = Store.Media();
                var apps = phone.Apps();
                Action<string, int, long> stat = (name, length, size) =>
                {
                    XmlElement s = (XmlElement)info.AppendChild(r.Doc.CreateElement(name));
                    Store.SetText(s, "length", length.ToString());
                    Store.SetText(s, "size", size.ToString());
                };
                stat("contact", Store.Children(Store.Doc("contacts.xml", "contacts"), "contact").Count(), 0);
                stat("sms", Store.Children(Store.Doc("sms.xml", "smslist"), "sms").Count(), 0);
                var user = apps.Where(a => Store.Text(a, "issystem") != "1").ToList();
                stat("installedappinfo", user.Count, user.Sum(a => Store.Long(a, "size")));
                foreach (string kind in new[] { "image", "audio", "video" })
                {
                    var list = Store.Children(media, kind).ToList();
                    stat(kind, list.Count, list.Sum(e => Store.Long(e, "size")));
                }
                stat("allinstalledappinfo", apps.Count, apps.Sum(a => Store.Long(a, "size")));
                stat("event", 0, 0);
                stat("calllog", Store.Children(Store.Doc("calllog.xml", "calllogs"), "calllog").Count(), 0);
                return;
            }
            r.Add(phone.Device["deviceinfo"]);
        }

        void StorageInfo(Reply r)
        {
            XmlElement info = r.Add(phone.Device["storageinfo"]);
            long memtotal = Store.Long(info, "memtotal"), sdtotal = Store.Long(info, "sdtotal");
            Store.SetText(info, "memavailable", Math.Max(0, memtotal - Store.DirSize(Path.Combine(Store.Root, "apps"))).ToString());
            Store.SetText(info, "sdavailable", Math.Max(0, sdtotal - Store.DirSize(Path.Combine(Store.Root, "sdcard"))).ToString());
        }

        /// <summary>Free bytes on the card, as the file channel checks them before a write.</summary>
        long SdAvailable()
        {
            return Store.Long(phone.Device["storageinfo"], "sdtotal") - Store.DirSize(Path.Combine(Store.Root, "sdcard"));
        }

        #endregion

        #region Contacts and groups

        void Groups(bool set, string action, XmlElement q, Reply r)
        {
            XmlElement groups = Store.Doc("contactgroups.xml", "contactgroups");
            XmlElement item = q["contactgroup"];
            if (!set) { foreach (XmlElement g in Store.Children(groups, "contactgroup")) r.Add(g); return; }
            if (action == "remove")
            {
                foreach (XmlElement g in Store.Children(groups, "contactgroup"))
                    if (item == null || g.GetAttribute("id") == item.GetAttribute("id")) groups.RemoveChild(g);
            }
            else if (action == "add")
            {
                XmlElement g = Clean(item, groups.OwnerDocument);
                g.SetAttribute("id", Store.NextId(groups, "contactgroup").ToString());
                groups.AppendChild(g);
                r.Add(g).SetAttribute("oldid", item.GetAttribute("id"));
            }
            else
            {
                XmlElement g = Store.ById(groups, "contactgroup", item.GetAttribute("id"));
                if (g == null) { r.Fail(404, "Exception:no group " + item.GetAttribute("id")); return; }
                Merge(g, item);
                r.Add(g);
            }
            Store.Save("contactgroups.xml");
        }

        void Contacts(bool set, string action, XmlElement q, Reply r)
        {
            XmlElement contacts = Store.Doc("contacts.xml", "contacts");
            XmlElement item = q["contact"];
            if (!set) { foreach (XmlElement c in Store.Children(contacts, "contact")) r.Add(c); return; }
            if (action == "remove")
            {
                foreach (XmlElement c in Store.Children(contacts, "contact"))
                    if (item == null || c.GetAttribute("id") == item.GetAttribute("id")) contacts.RemoveChild(c);
                Store.Save("contacts.xml");
                return;
            }
            if (item == null) { r.Fail(400, "Exception:no contact"); return; }
            int nextItem = Store.NextId(contacts, "item");
            var renumbered = new List<KeyValuePair<XmlElement, string>>();
            XmlElement stored;
            if (action == "add")
            {
                stored = Clean(item, contacts.OwnerDocument);
                string id = Store.NextId(contacts, "contact").ToString();
                stored.SetAttribute("id", id);
                Store.SetText(stored, "contactid", id);
                Store.SetText(stored, "nameid", id);
                foreach (string list in ContactLists)
                {
                    XmlElement wrapper = stored[list], sent = item[list];
                    if (wrapper == null) continue;
                    var sentItems = Store.Children(sent, "item").ToList();
                    var items = Store.Children(wrapper, "item").ToList();
                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i].SetAttribute("id", (nextItem++).ToString());
                        renumbered.Add(new KeyValuePair<XmlElement, string>(items[i], sentItems[i].GetAttribute("id")));
                    }
                }
                contacts.AppendChild(stored);
            }
            else
            {
                stored = Store.ById(contacts, "contact", item.GetAttribute("id"));
                if (stored == null) { r.Fail(404, "Exception:no contact " + item.GetAttribute("id")); return; }
                if (item.HasAttribute("sourceid")) stored.SetAttribute("sourceid", item.GetAttribute("sourceid"));
                Merge(stored, item, ContactLists);
                foreach (string list in ContactLists)
                {
                    XmlElement sent = item[list];
                    if (sent == null) continue;
                    XmlElement wrapper = stored[list] ?? (XmlElement)stored.AppendChild(contacts.OwnerDocument.CreateElement(list));
                    foreach (XmlElement sub in Store.Children(sent, "item"))
                    {
                        XmlElement old = Store.ById(wrapper, "item", sub.GetAttribute("id"));
                        string state = sub.GetAttribute("state");
                        if (old != null) wrapper.RemoveChild(old);
                        if (state == "Remove") continue;
                        XmlElement copy = Clean(sub, contacts.OwnerDocument);
                        if (state == "Add" || old == null)
                        {
                            copy.SetAttribute("id", (nextItem++).ToString());
                            renumbered.Add(new KeyValuePair<XmlElement, string>(copy, sub.GetAttribute("id")));
                        }
                        wrapper.AppendChild(copy);
                    }
                    if (!wrapper.HasChildNodes) stored.RemoveChild(wrapper);
                }
            }
            if (item["icondata"] != null)
                Store.SetText(stored, "icon", item["icondata"].InnerText.Length > 0 ? "content://com.android.contacts/contacts/" + stored.GetAttribute("id") + "/photo" : null);
            Store.Save("contacts.xml");

            // The reply is the stored contact; the contact and each renumbered item carry the id
            // the program gave them as oldid.
            foreach (var kv in renumbered) kv.Key.SetAttribute("oldid", kv.Value);
            XmlElement reply = r.Add(stored);
            foreach (var kv in renumbered) kv.Key.RemoveAttribute("oldid");
            if (action == "add") reply.SetAttribute("oldid", item.GetAttribute("id"));
        }

        #endregion

        #region Messages and call log

        XmlElement SmsDoc => Store.Doc("sms.xml", "smslist");

        static string Digits(string number)
        {
            string d = new string((number ?? "").Where(char.IsDigit).ToArray());
            return d.Length > 8 ? d.Substring(d.Length - 8) : d;
        }

        /// <summary>The threads, derived from the messages as Android's threads table is.</summary>
        List<XmlElement> ThreadList(XmlDocument into)
        {
            var result = new List<XmlElement>();
            foreach (var g in Store.Children(SmsDoc, "sms").GroupBy(s => Store.Text(s, "threadid")).OrderBy(g => int.Parse("0" + g.Key)))
            {
                var last = g.OrderBy(s => Store.Long(s, "time")).Last();
                int unread = g.Count(s => Store.Text(s, "read") != "1");
                XmlElement t = into.CreateElement("thread");
                t.SetAttribute("id", g.Key);
                Store.SetText(t, "msgcount", g.Count().ToString());
                Store.SetText(t, "unreadcount", unread.ToString());
                Store.SetText(t, "snippet", Store.Text(last, "content"));
                Store.SetText(t, "time", Store.Text(last, "time"));
                Store.SetText(t, "number", Store.Text(last, "number"));
                Store.SetText(t, "read", unread == 0 ? "1" : "0");
                result.Add(t);
            }
            return result;
        }

        void Threads(bool set, string action, XmlElement q, Reply r)
        {
            XmlElement thread = q["thread"];
            string id = thread == null ? null : thread.GetAttribute("id");
            if (action == "remove")
            {
                foreach (XmlElement s in Store.Children(SmsDoc, "sms"))
                    if (id == null || Store.Text(s, "threadid") == id) SmsDoc.RemoveChild(s);
                Store.Save("sms.xml");
                return;
            }
            if (action == "read" || (set && action == "update" && Store.Text(thread, "read") == "1"))
            {
                foreach (XmlElement s in Store.Children(SmsDoc, "sms"))
                    if (Store.Text(s, "threadid") == id) Store.SetText(s, "read", "1");
                Store.Save("sms.xml");
            }
            foreach (XmlElement t in ThreadList(r.Doc))
                if (id == null || t.GetAttribute("id") == id) r.Items.Add(t);
        }

        void Sms(bool set, string action, XmlElement q, Reply r)
        {
            XmlElement item = q["sms"];
            if (!set)
            {
                XmlElement thread = q["thread"];
                foreach (XmlElement s in Store.Children(SmsDoc, "sms"))
                    if (thread == null || Store.Text(s, "threadid") == thread.GetAttribute("id")) r.Add(s);
                return;
            }
            if (action == "remove")
            {
                foreach (XmlElement s in Store.Children(SmsDoc, "sms"))
                    if (item == null || s.GetAttribute("id") == item.GetAttribute("id")) SmsDoc.RemoveChild(s);
                Store.Save("sms.xml");
                return;
            }
            if (action == "add") { r.Add(AddSms(item)).SetAttribute("oldid", item.GetAttribute("id")); return; }
            XmlElement stored = Store.ById(SmsDoc, "sms", item.GetAttribute("id"));
            if (stored == null) { r.Fail(404, "Exception:no sms " + item.GetAttribute("id")); return; }
            Merge(stored, item, "threadid");
            Store.Save("sms.xml");
            r.Add(stored);
        }

        /// <summary>Stores a message in the thread of its number (a new thread for a new number).</summary>
        XmlElement AddSms(XmlElement item)
        {
            XmlElement stored = Clean(item, SmsDoc.OwnerDocument);
            stored.SetAttribute("id", Store.NextId(SmsDoc, "sms").ToString());
            string key = Digits(Store.Text(item, "number"));
            var same = Store.Children(SmsDoc, "sms").FirstOrDefault(s => Digits(Store.Text(s, "number")) == key);
            int threadId = same != null ? int.Parse(Store.Text(same, "threadid"))
                : Store.Children(SmsDoc, "sms").Select(s => (int)Store.Long(s, "threadid")).DefaultIfEmpty(0).Max() + 1;
            Store.SetText(stored, "threadid", threadId.ToString());
            if (stored["time"] == null) Store.SetText(stored, "time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
            SmsDoc.AppendChild(stored);
            Store.Save("sms.xml");
            return stored;
        }

        /// <summary>The program sends an SMS: it is stored as sent, and the reply is a notify.</summary>
        string HandleMsg(XmlElement msg)
        {
            var doc = new XmlDocument();
            XmlElement reply = doc.CreateElement("msg");
            reply.SetAttribute("id", msg.GetAttribute("id"));
            XmlElement body = msg["body"];
            if (body == null || body.GetAttribute("ns") != "sms")
            {
                reply.SetAttribute("type", "error");
                XmlElement error = (XmlElement)reply.AppendChild(doc.CreateElement("error"));
                error.SetAttribute("code", "404");
                error.InnerText = "unknown message";
                return reply.OuterXml;
            }
            XmlElement sms;
            lock (Store.Sync)
            {
                var item = doc.CreateElement("sms");
                Store.SetText(item, "number", body.GetAttribute("to"));
                Store.SetText(item, "content", Store.Text(body["sms"], "content") ?? "");
                Store.SetText(item, "type", "Sent");
                Store.SetText(item, "read", "1");
                sms = AddSms(item);
            }
            Log.Write("daemon: sms sent to " + body.GetAttribute("to"));
            reply.SetAttribute("type", "notify");
            XmlElement rb = (XmlElement)reply.AppendChild(doc.CreateElement("body"));
            rb.SetAttribute("ns", "sms");
            rb.AppendChild(doc.ImportNode(sms, true));
            return reply.OuterXml;
        }

        void CallLog(bool set, string action, XmlElement q, Reply r)
        {
            XmlElement calls = Store.Doc("calllog.xml", "calllogs");
            XmlElement item = q["calllog"];
            if (!set) { foreach (XmlElement c in Store.Children(calls, "calllog")) r.Add(c); return; }
            if (action == "remove")
            {
                foreach (XmlElement c in Store.Children(calls, "calllog"))
                    if (item == null || c.GetAttribute("id") == item.GetAttribute("id")) calls.RemoveChild(c);
            }
            else if (action == "add")
            {
                XmlElement c = Clean(item, calls.OwnerDocument);
                c.SetAttribute("id", Store.NextId(calls, "calllog").ToString());
                calls.AppendChild(c);
                r.Add(c).SetAttribute("oldid", item.GetAttribute("id"));
            }
            else
            {
                XmlElement c = Store.ById(calls, "calllog", item.GetAttribute("id"));
                if (c == null) { r.Fail(404, "Exception:no call " + item.GetAttribute("id")); return; }
                Merge(c, item);
                r.Add(c);
            }
            Store.Save("calllog.xml");
        }

        #endregion

        #region Apps

        void Apps(bool set, string action, XmlElement q, Reply r)
        {
            XmlElement item = q["installedappinfo"];
            string pkg = Store.Text(item, "packagename");
            XmlElement app = pkg == null ? null : phone.FindApp(pkg);
            switch (action)
            {
                case "read":
                    if (pkg != null) { if (app != null) r.Add(app); else r.Fail(404, "Exception:no package " + pkg); return; }
                    bool system = Store.Text(q, "issystem") == "true" || Store.Text(q, "issystem") == "1";
                    foreach (XmlElement a in phone.Apps())
                        if (system || Store.Text(a, "issystem") != "1") r.Add(a);
                    return;
                case "thumbnail":
                    if (app == null) { r.Fail(404, "Exception:no package " + pkg); return; }
                    r.Add("installedappinfo", null, "packagename", pkg, "icon", Store.Text(app, "icon") ?? "");
                    return;
                case "exist":
                    r.Add("exist", app != null ? "true" : "false");
                    return;
                case "prop":
                    r.Add("unmarket", "true");
                    return;
                case "smsapp":
                    if (set) { Store.SetText(phone.Device, "smsapp", pkg); Store.Save("device.xml"); }
                    r.Add("installedappinfo", null, "packagename", Store.Text(phone.Device, "smsapp") ?? "com.android.mms");
                    return;
                case "add":
                    {
                        string error = phone.Install(Store.Text(item, "sourcedir"), true, (int)Store.Long(item, "location"), out XmlElement node);
                        if (error != null) { r.Fail(1, "Exception:" + error); return; }
                        r.Add(node);
                        r.Add("unmarket", "true");
                        return;
                    }
                case "remove":
                    if (item == null)
                    {
                        foreach (XmlElement a in phone.Apps())
                            if (Store.Text(a, "issystem") != "1" && Store.Text(a, "packagename") != Phone.DaemonPackage)
                                phone.Uninstall(Store.Text(a, "packagename"));
                        return;
                    }
                    if (!phone.Uninstall(pkg)) { r.Fail(1, "Exception:DELETE_FAILED_INTERNAL_ERROR"); return; }
                    r.Add("retCode", "0");
                    return;
                case "app2sd":
                    if (app == null) { r.Fail(404, "Exception:no package " + pkg); return; }
                    Store.SetText(app, "isextstorage", Store.Text(app, "isextstorage") == "1" ? "0" : "1");
                    Store.Save("apps.xml");
                    r.Add("retCode", "0");
                    return;
                default:
                    r.Fail(400, "Exception:unknown action " + action);
                    return;
            }
        }

        #endregion

        #region Media

        void Media(string kind, bool set, string action, XmlElement q, Reply r)
        {
            XmlElement media = Store.Media();
            XmlElement item = q[kind];
            if (!set) { foreach (XmlElement e in Store.Children(media, kind)) r.Add(e); return; }
            if (action == "remove")
            {
                foreach (XmlElement e in Store.Children(media, kind))
                {
                    if (item != null && e.GetAttribute("id") != item.GetAttribute("id")) continue;
                    string file = Store.Local(Store.Text(e, "path"));
                    if (File.Exists(file)) File.Delete(file);
                    media.RemoveChild(e);
                }
                Store.Save("media.xml");
                return;
            }
            if (item == null) { r.Fail(400, "Exception:no " + kind); return; }
            XmlElement stored = action == "add" ? Store.FindMedia(Store.Text(item, "path")) : Store.ById(media, kind, item.GetAttribute("id"));
            if (stored == null) { r.Fail(404, "Exception:no such " + kind); return; }
            if (action != "add") { Merge(stored, item, "path", "size", "folder"); Store.Save("media.xml"); }
            XmlElement reply = r.Add(stored);
            if (action == "add") reply.SetAttribute("oldid", item.GetAttribute("id"));
        }

        void Playlists(bool set, string action, XmlElement q, Reply r)
        {
            XmlElement media = Store.Media();
            XmlElement item = q["playlist"];
            if (!set) { foreach (XmlElement p in Store.Children(media, "playlist")) r.Add(p); return; }
            if (action == "remove")
            {
                foreach (XmlElement p in Store.Children(media, "playlist"))
                    if (item == null || p.GetAttribute("id") == item.GetAttribute("id")) media.RemoveChild(p);
                Store.Save("media.xml");
                return;
            }
            XmlElement stored;
            if (action == "add")
            {
                stored = Clean(item, media.OwnerDocument);
                stored.SetAttribute("id", (Store.Children(media, "playlist").Select(p => int.Parse(p.GetAttribute("id"))).DefaultIfEmpty(0).Max() + 1).ToString());
                media.AppendChild(stored);
            }
            else
            {
                stored = Store.ById(media, "playlist", item.GetAttribute("id"));
                if (stored == null) { r.Fail(404, "Exception:no playlist " + item.GetAttribute("id")); return; }
                Merge(stored, item, "members");
                XmlElement members = stored["members"] ?? (XmlElement)stored.AppendChild(media.OwnerDocument.CreateElement("members"));
                foreach (XmlElement m in Store.Children(item["members"] ?? item.OwnerDocument.CreateElement("members"), "item"))
                {
                    var old = Store.Children(members, "item").FirstOrDefault(x => x.InnerText == m.InnerText);
                    if (old != null) members.RemoveChild(old);
                    if (m.GetAttribute("state") != "Remove") members.AppendChild(Clean(m, media.OwnerDocument));
                }
            }
            Store.Save("media.xml");
            XmlElement reply = r.Add(stored);
            if (action == "add") reply.SetAttribute("oldid", item.GetAttribute("id"));
        }

        void MediaScanner(XmlElement q, Reply r)
        {
            string path = Store.Text(q["mediascanner"], "path");
            XmlElement e = path == null ? null : Store.FindMedia(path);
            if (e == null)
            {
                if (path != null && File.Exists(Store.Local(path))) { r.Add("mediascanner", null, "id", "0", "path", path, "name", Path.GetFileName(path)); return; }
                r.Fail(404, "Exception:no media file " + path);
                return;
            }
            XmlElement node = r.Add("mediascanner", null, "id", e.GetAttribute("id"), "mediatype", e.Name);
            foreach (XmlElement f in Store.Children(e, null))
                if (f.Name != "orientation") node.AppendChild(r.Doc.ImportNode(f, true));
        }

        #endregion

        #region Files

        void Files(string ns, string action, XmlElement q, Reply r)
        {
            string path = Store.Text(q, "path");
            string local = path == null ? null : Store.Local(path);
            switch (action)
            {
                case "bind":
                case "unbind":
                    {
                        int port = (int)Store.Long(q, "port");
                        if (port == 0) port = DefaultFilePort;
                        lock (boundPorts) { if (action == "bind") boundPorts.Add(port); else boundPorts.Remove(port); }
                        r.Add("port", port.ToString());
                        return;
                    }
                case "create" when Store.Text(q, "isdir") == "true":
                    Directory.CreateDirectory(local);
                    return;
                case "read":
                case "create":
                case "write":
                case "thumbnail":
                    OpenFile(ns, action, q, path, local, r);
                    return;
                case "terminate":
                    return;
                case "dir":
                    if (!Directory.Exists(local)) { r.Fail(2, "Exception:no such directory " + path); return; }
                    foreach (string e in Directory.GetFileSystemEntries(local).OrderBy(x => x, StringComparer.Ordinal))
                    {
                        if (e.EndsWith(".part")) continue;
                        bool dir = Directory.Exists(e);
                        XmlElement f = FileNode(r, e, false);
                        Store.SetText(f, "haschild", (dir && Directory.GetFileSystemEntries(e).Length > 0).ToString().ToLowerInvariant());
                    }
                    return;
                case "prop":
                    FileNode(r, local, true);
                    return;
                case "md5":
                    if (!File.Exists(local)) { r.Fail(2, "Exception:no such file " + path); return; }
                    using (var md5 = MD5.Create())
                    using (var fs = File.OpenRead(local))
                        r.Add("MD5", BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant());
                    return;
                case "del":
                    if (File.Exists(local)) File.Delete(local);
                    else if (Directory.Exists(local)) Directory.Delete(local, true);
                    else r.Fail(2, "Exception:no such file " + path);
                    return;
                case "rename":
                    {
                        string newname = Store.Text(q, "newname") ?? "";
                        string dest = newname.StartsWith("/") ? Store.Local(newname) : Path.Combine(Path.GetDirectoryName(local), newname);
                        if (File.Exists(local)) File.Move(local, dest);
                        else if (Directory.Exists(local)) Directory.Move(local, dest);
                        else r.Fail(2, "Exception:no such file " + path);
                        return;
                    }
                case "copy":
                case "move":
                    {
                        string src = Store.Local(Store.Text(q["file"], "srcpath"));
                        string dest = Store.Local(Store.Text(q["file"], "destpath"));
                        if (!File.Exists(src)) { r.Fail(2, "Exception:no such file " + Store.Text(q["file"], "srcpath")); return; }
                        Directory.CreateDirectory(Path.GetDirectoryName(dest));
                        if (action == "copy") File.Copy(src, dest, true);
                        else { if (File.Exists(dest)) File.Delete(dest); File.Move(src, dest); }
                        return;
                    }
                case "search":
                    {
                        string value = (Store.Text(q, "searchvalue") ?? "").ToLowerInvariant();
                        if (!Directory.Exists(local)) return;
                        foreach (string e in Directory.GetFileSystemEntries(local, "*", SearchOption.AllDirectories))
                            if (Path.GetFileName(e).ToLowerInvariant().Contains(value))
                                r.Add("file", null, "isdir", Directory.Exists(e) ? "true" : "false", "path", Store.DevicePath(e));
                        return;
                    }
                case "updateid":
                    return;
                default:
                    r.Fail(400, "Exception:unknown action " + action);
                    return;
            }
        }

        XmlElement FileNode(Reply r, string local, bool withPath)
        {
            bool dir = Directory.Exists(local), file = File.Exists(local);
            DateTime t = dir ? Directory.GetLastWriteTimeUtc(local) : file ? File.GetLastWriteTimeUtc(local) : DateTime.MinValue;
            string ms = dir || file ? ((long)(t - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString() : "0";
            return r.Add("file", null,
                "name", Path.GetFileName(local),
                "path", withPath ? Store.DevicePath(local) : null,
                "length", file ? new FileInfo(local).Length.ToString() : "0",
                "addtime", ms, "lastmodified", ms,
                "isdir", dir ? "true" : "false",
                "canread", dir || file ? "true" : "false",
                "canwrite", "true",
                "isexists", dir || file ? "true" : "false");
        }

        #endregion
    }
}
