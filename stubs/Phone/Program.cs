// Stand-in for an Android phone plugged in by USB (no phone can be plugged into this machine).
// One process per phone: `mono Phone.exe stubs/phones/NAME [--port N] [--adb PATH] [--unauthorized]`.
// --unauthorized: the phone has not yet allowed this computer (adb lists it "unauthorized") until
// `kill -USR1 PID`, the user tapping Allow.
// It serves adb's device side on 127.0.0.1:PORT (first free port from 6001; adb itself scans
// 5555-5585 for emulators), plugs itself into the real adb server with `adb connect`, does so
// again whenever the server has dropped it, and unplugs (`adb disconnect`) at exit. The phone's
// content lives in its folder (see Store.cs); the on-phone daemon is in Daemon.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Mono.Unix;
using Mono.Unix.Native;

namespace StandInPhone
{
    static class Log
    {
        public static string Name = "phone";
        public static bool Debug = Environment.GetEnvironmentVariable("PHONE_DEBUG") == "1";
        static readonly object sync = new object();

        public static void Write(string text)
        {
            lock (sync) Console.Error.WriteLine("[" + Name + "] " + text);
        }
    }

    class Phone
    {
        public const string DaemonPackage = "com.syromex.mobilego";

        public readonly Store Store;
        public readonly Shell Shell;
        public readonly Daemon Daemon;

        public Phone(string folder)
        {
            Store = new Store(folder);
            Shell = new Shell(this);
            Daemon = new Daemon(this);
        }

        #region Properties (device.xml)

        public XmlElement Device => Store.Doc("device.xml", "phone");

        public IEnumerable<KeyValuePair<string, string>> Props()
        {
            XmlElement props = Device["props"];
            if (props == null) yield break;
            foreach (XmlElement p in Store.Children(props, "prop"))
                yield return new KeyValuePair<string, string>(p.GetAttribute("name"), p.InnerText);
        }

        public string Prop(string name)
        {
            return Props().Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
        }

        /// <summary>adbd's CNXN banner; no features, so adb uses plain shell: and sync:.</summary>
        public string Banner =>
            "device::ro.product.name=" + Prop("ro.product.name") + ";ro.product.model=" + Prop("ro.product.model")
            + ";ro.product.device=" + Prop("ro.product.device") + ";";

        #endregion

        #region Packages (apps.xml, apps/)

        public XmlElement AppsDoc => Store.Doc("apps.xml", "apps");

        public List<XmlElement> Apps()
        {
            lock (Store.Sync) return Store.Children(AppsDoc, "installedappinfo").ToList();
        }

        public XmlElement FindApp(string pkg)
        {
            return Apps().FirstOrDefault(a => Store.Text(a, "packagename") == pkg);
        }

        /// <summary>
        /// Installs the APK at a path on the phone, as the package manager does. Returns null on
        /// success, else the INSTALL_FAILED_* code Android gives.
        /// </summary>
        public string Install(string devicePath, bool replace, int location, out XmlElement node)
        {
            node = null;
            string local = Store.Local(devicePath);
            if (!File.Exists(local)) return "INSTALL_FAILED_INVALID_URI";
            ApkInfo apk = ApkInfo.Read(local);
            if (apk == null) return "INSTALL_FAILED_INVALID_APK";
            lock (Store.Sync)
            {
                XmlElement old = FindApp(apk.Package);
                if (old != null && !replace) return "INSTALL_FAILED_ALREADY_EXISTS";
                string sourcedir = Store.AppDir + "/" + apk.Package + ".apk";
                string dest = Store.Local(sourcedir);
                if (Path.GetFullPath(dest) != Path.GetFullPath(local)) File.Copy(local, dest, true);
                XmlElement app = old ?? (XmlElement)AppsDoc.AppendChild(AppsDoc.OwnerDocument.CreateElement("installedappinfo"));
                Store.SetText(app, "packagename", apk.Package);
                Store.SetText(app, "versionname", apk.VersionName ?? "");
                Store.SetText(app, "appname", string.IsNullOrEmpty(apk.Label) || apk.Label.StartsWith("@") ? apk.Package : apk.Label);
                Store.SetText(app, "issystem", "0");
                Store.SetText(app, "sourcedir", sourcedir);
                Store.SetText(app, "versioncode", apk.VersionCode.ToString());
                Store.SetText(app, "size", new FileInfo(dest).Length.ToString());
                Store.SetText(app, "installdate", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
                Store.SetText(app, "isrunning", "0");
                Store.SetText(app, "isextstorage", location == 2 ? "1" : "0");
                Store.SetText(app, "iscanmove", "1");
                Store.Save("apps.xml");
                node = app;
                Log.Write("installed " + apk.Package + " " + apk.VersionName);
                return null;
            }
        }

        public bool Uninstall(string pkg)
        {
            lock (Store.Sync)
            {
                XmlElement app = FindApp(pkg);
                if (app == null || Store.Text(app, "issystem") == "1") return false;
                string file = Store.Local(Store.Text(app, "sourcedir"));
                if (File.Exists(file)) File.Delete(file);
                AppsDoc.RemoveChild(app);
                Store.Save("apps.xml");
            }
            if (pkg == DaemonPackage) Daemon.Stop();
            Log.Write("uninstalled " + pkg);
            return true;
        }

        #endregion
    }

    static class Program
    {
        static string adb = "adb";
        static string serial;
        static volatile bool exiting;

        static int Main(string[] args)
        {
            string folder = null;
            int port = 0;
            bool unauthorized = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--adb" && i + 1 < args.Length) adb = args[++i];
                else if (args[i] == "--unauthorized") unauthorized = true;
                else folder = args[i];
            }
            if (folder == null || !Directory.Exists(folder))
            {
                Console.Error.WriteLine("usage: mono Phone.exe stubs/phones/NAME [--port N] [--adb PATH] [--unauthorized]");
                return 2;
            }
            Log.Name = Path.GetFileName(Path.GetFullPath(folder).TrimEnd('/'));
            var phone = new Phone(folder);

            TcpListener listener = null;
            for (int p = port != 0 ? port : 6001; listener == null && p < 6100; p++)
            {
                try
                {
                    var l = new TcpListener(IPAddress.Loopback, p);
                    l.Start();
                    listener = l;
                    port = p;
                }
                catch (SocketException)
                {
                    if (port != 0 && p == port) { Console.Error.WriteLine("port " + port + " is taken"); return 1; }
                }
            }
            if (listener == null) { Console.Error.WriteLine("no free port from 6001"); return 1; }
            serial = "127.0.0.1:" + port;
            var adbDevice = new AdbDevice(phone, listener) { Unauthorized = unauthorized };
            adbDevice.Start();
            Log.Write("stand-in phone '" + phone.Prop("ro.product.model") + "' listening on " + serial);

            // Ctrl-C, kill and a closed terminal unplug the phone before it exits.
            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGHUP) };
            new Thread(() => { UnixSignal.WaitAny(signals); Unplug(); Environment.Exit(0); }) { IsBackground = true }.Start();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Unplug();
            var allow = new UnixSignal(Signum.SIGUSR1);
            new Thread(() => { while (allow.WaitOne()) adbDevice.Allow(); }) { IsBackground = true }.Start();

            // Plug in, and plug in again whenever the adb server no longer lists this phone (or
            // has kept it offline, e.g. from an earlier run on this port).
            int offline = 0;
            while (!exiting)
            {
                try
                {
                    string state = State();
                    offline = state == "offline" ? offline + 1 : 0;
                    if (offline >= 3) { Log.Write(RunAdb("disconnect " + serial).Trim()); state = null; offline = 0; }
                    if (state == null && !exiting) Log.Write(RunAdb("connect " + serial).Trim());
                }
                catch (Exception ex) { Log.Write("adb: " + ex.Message); }
                Thread.Sleep(2000);
            }
            return 0;
        }

        /// <summary>This phone's state in `adb devices`, null when it isn't listed.</summary>
        static string State()
        {
            foreach (string line in RunAdb("devices").Split('\n'))
            {
                string[] cols = line.Trim().Split('\t');
                if (cols.Length >= 2 && cols[0] == serial) return cols[1].Trim();
            }
            return null;
        }

        static void Unplug()
        {
            if (exiting) return;
            exiting = true;
            try { Log.Write(RunAdb("disconnect " + serial).Trim()); } catch (Exception) { }
        }

        static string RunAdb(string arguments)
        {
            var psi = new ProcessStartInfo(adb, arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true
            };
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Close();
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(20000);
                return output + err.Result;
            }
        }
    }
}
