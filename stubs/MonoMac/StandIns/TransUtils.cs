// Stands in for the native helper class "TransUtils" of the UI framework: one running instance (a
// pid file in the temp folder), the update-reserve save, the registration warning (an alert
// printed; on exit it terminates the program) and the system version (this host's).
using System;
using System.IO;
using System.Diagnostics;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.Host;
using MonoMac.ObjCRuntime;

namespace MonoMac.StandIns {

	[NativeClass ("TransUtils")]
	class TransUtils : NativeObject {
		// A second instance leaves, as it would after bringing the first one to the front.
		[Export ("runOneInstance")]
		static void RunOneInstance ()
		{
			var id = NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleIdentifier")?.ToString () ?? "MonoMac";
			var pidFile = Path.Combine (Path.GetTempPath (), id + ".pid");
			int self = Process.GetCurrentProcess ().Id;
			if (File.Exists (pidFile) && int.TryParse (File.ReadAllText (pidFile).Trim (), out var pid) && pid != self && Directory.Exists ("/proc/" + pid)) {
				TextUI.Print ("TransUtils: another instance is running (pid " + pid + ")");
				TextUI.Exit (0);
				return;
			}
			File.WriteAllText (pidFile, self.ToString ());
		}

		[Export ("autoSaveUpdateReserve")]
		static bool AutoSaveUpdateReserve () => true;

		[Export ("warnRegistration:exitApplication:")]
		static void WarnRegistration (string message, bool exitApplication)
		{
			if (exitApplication)
				NSApplication.SharedApplication.Terminate (null);
		}

		[Export ("osVersionMajor")]
		static int OsVersionMajor () => Environment.OSVersion.Version.Major;

		[Export ("osVersionMinor")]
		static int OsVersionMinor () => Environment.OSVersion.Version.Minor;

		[Export ("osVersionBugFix")]
		static int OsVersionBugFix () => Math.Max (0, Environment.OSVersion.Version.Build);
	}
}
