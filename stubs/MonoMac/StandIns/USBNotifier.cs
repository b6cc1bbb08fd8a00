// Stands in for the native USB notifier "USBNotifier" (IOKit's plug and unplug notices). The bus here
// is adb: once listening, it runs "adb devices -l" every second ($ADB, else adb from the PATH) and
// reports each phone that appears in state "device" or "unauthorized" (on the bus, not yet allowed)
// or goes, through the connect / disconnect callbacks (C function pointers taking an NSDictionary*),
// on the main thread. The dictionary holds the keys the program reads: locationID (stable per
// serial), "USB Product Name" (the model), "USB Serial Number" (the adb serial), idVendor 0x18d1 and
// idProduct 0x4ee7 (an Android phone with adb on) and DeviceInterface (the adb interface: class 255,
// subclass 66, protocol 1).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using MonoMac.Foundation;
using MonoMac.Host;
using MonoMac.ObjCRuntime;

namespace MonoMac.StandIns {

	[NativeClass ("USBNotifier")]
	class USBNotifier : NativeObject {
		delegate void Callback (IntPtr usbInfo);

		readonly Dictionary<string, NSDictionary> present = new Dictionary<string, NSDictionary> ();
		IntPtr connect, disconnect;
		Thread poller;
		volatile bool listening;

		[Export ("setUSBNotifierConnectCallback:")]
		void SetConnectCallback (IntPtr callback) => connect = callback;

		[Export ("setUSBNotifierDisConnectCallback:")]
		void SetDisConnectCallback (IntPtr callback) => disconnect = callback;

		[Export ("startListen")]
		bool StartListen ()
		{
			if (listening)
				return true;
			listening = true;
			poller = new Thread (Poll) { IsBackground = true, Name = "USBNotifier" };
			poller.Start ();
			return true;
		}

		[Export ("stopListen")]
		void StopListen ()
		{
			listening = false;
		}

		void Poll ()
		{
			while (listening) {
				var phones = Devices ();
				if (phones != null) {
					foreach (var serial in present.Keys.Except (phones.Keys).ToList ()) {
						var info = present [serial];
						present.Remove (serial);
						Report ("disconnect", disconnect, serial, info);
					}
					foreach (var phone in phones.Where (p => !present.ContainsKey (p.Key))) {
						var info = Info (phone.Key, phone.Value);
						present [phone.Key] = info;
						Report ("connect", connect, phone.Key, info);
					}
				}
				Thread.Sleep (1000);
			}
		}

		void Report (string what, IntPtr callback, string serial, NSDictionary info)
		{
			TextUI.Print ("USBNotifier " + what + " " + Runtime.Format (serial));
			if (callback != IntPtr.Zero)
				MainThread.Post (() => Marshal.GetDelegateForFunctionPointer (callback, typeof (Callback)).DynamicInvoke (info.Handle));
		}

		// The phones adb lists as "device" or "unauthorized": serial -> model (null when adb cannot be run).
		static Dictionary<string, string> Devices ()
		{
			var adb = Environment.GetEnvironmentVariable ("ADB");
			var start = new ProcessStartInfo (string.IsNullOrEmpty (adb) ? "adb" : adb, "devices -l") {
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
			};
			try {
				using (var p = Process.Start (start)) {
					p.ErrorDataReceived += (s, e) => { };
					p.BeginErrorReadLine ();
					var lines = p.StandardOutput.ReadToEnd ().Split ('\n');
					p.WaitForExit ();
					if (p.ExitCode != 0)
						return null;
					var phones = new Dictionary<string, string> ();
					foreach (var line in lines) {
						var words = line.Split ((char[]) null, StringSplitOptions.RemoveEmptyEntries);
						if (words.Length >= 2 && (words [1] == "device" || words [1] == "unauthorized")) {
							var model = words.FirstOrDefault (w => w.StartsWith ("model:", StringComparison.Ordinal));
							phones [words [0]] = model == null ? words [0] : model.Substring (6).Replace ('_', ' ');
						}
					}
					return phones;
				}
			} catch (System.ComponentModel.Win32Exception) {
				return null;
			}
		}

		static NSDictionary Info (string serial, string model)
		{
			var adbInterface = NSDictionary.FromPairs ("bInterfaceClass", 255, "bInterfaceSubClass", 66, "bInterfaceProtocol", 1);
			return NSDictionary.FromPairs ("locationID", LocationOf (serial), "USB Product Name", model, "USB Serial Number", serial,
				"idVendor", 0x18d1, "idProduct", 0x4ee7, "DeviceInterface", new NSArray (new NSObject[] { adbInterface }));
		}

		// The same serial always sits at the same location (an FNV-1a hash of it).
		static int LocationOf (string serial)
		{
			uint h = 2166136261;
			foreach (char c in serial)
				h = (h ^ c) * 16777619;
			return (int) (h & 0x7fffffff);
		}
	}
}
