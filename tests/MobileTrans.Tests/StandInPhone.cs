using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.DeviceManagement;

namespace MobileTrans.Tests
{
	/// <summary>
	/// A stand-in phone (stubs/Phone) started on a copy of one of the sample phones, plugged into
	/// the machine's adb; Device is the program's own AndroidDevice for it, made by DeviceManager.
	/// </summary>
	public sealed class StandInPhone : IDisposable
	{
		// Phones take ports 6010-6099 in turn (the stand-in's range), from a random start.
		static int phones = new Random().Next(0, 90);
		readonly Process process;
		public readonly string Folder;
		public readonly string Serial;
		public IMobileDevice Device;

		public static string RepoRoot
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "MobileTrans.sln")))
					dir = Path.GetDirectoryName(dir);
				return dir;
			}
		}

		public static void UseProgramConfig()
		{
			if (ZalrelinConfig.AppConfig == null)
			{
				string home = Path.Combine(Path.GetTempPath(), "mt-config-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(home);
				string config = Path.Combine(home, "IniConfig.xml");
				// The transfer cache and the converter's output are this process's own: test runs at the same time copy files of the same names.
				File.WriteAllText(config, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IniConfig.xml")).Replace("/tmp/MobileTrans/", home + "/"));
				ZalrelinConfig.AppConfig = new ZalrelinConfig(config, SwitchNames.MasterSwitch, 1125, "moblieTransferMac");
			}
		}

		/// <summary>
		/// adbServerPort, when given, plugs the phone into an adb server of its own on that port
		/// (the program's tests give the started program the same one). An unauthorized phone has not
		/// yet allowed this computer: adb lists it "unauthorized" until Allow.
		/// </summary>
		public StandInPhone(string sample, Action<string> prepare = null, int adbServerPort = 0, bool unauthorized = false)
		{
			UseProgramConfig();
			Folder = Path.Combine(Path.GetTempPath(), "phone-" + sample + "-" + Guid.NewGuid().ToString("N"));
			Copy(Path.Combine(RepoRoot, "stubs", "phones", sample), Folder);
			if (prepare != null)
				prepare(Folder);
			int port = 6010 + Interlocked.Increment(ref phones) % 90;
			Serial = "127.0.0.1:" + port;
			string exe = Path.Combine(RepoRoot, "stubs", "Phone", "bin", "Debug", "net48", "Phone.exe");
			var info = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" --port {2}{3}", exe, Folder, port, unauthorized ? " --unauthorized" : ""))
			{
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
			};
			if (adbServerPort != 0)
				info.EnvironmentVariables["ANDROID_ADB_SERVER_PORT"] = adbServerPort.ToString();
			process = Process.Start(info);
			process.OutputDataReceived += (s, e) => { };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			string devices = string.Empty, listed = Serial + (unauthorized ? "\tunauthorized" : "\tdevice");
			for (int i = 0; i < 100 && !(devices = Adb("devices", adbServerPort)).Contains(listed); i++)
				Thread.Sleep(200);
			Assert.Contains(listed, devices);
		}

		/// <summary>The user taps Allow on the phone's "Allow USB debugging?" dialog.</summary>
		public void Allow()
		{
			Process.Start("kill", "-USR1 " + process.Id).WaitForExit();
		}

		/// <summary>
		/// Plugs the phone in as the USB notifier does: DeviceManager makes its device.
		/// </summary>
		public IMobileDevice Plug()
		{
			IMobileDevice inserted = null;
			MobileDeviceEventHandler handler = d => inserted = d;
			DeviceManager.DeviceInserted += handler;
			DeviceManager.OnDeviceArrival(Serial, "null", 0x18d1, 0x4ee7, Serial, true);
			DeviceManager.DeviceInserted -= handler;
			Device = inserted;
			return inserted;
		}

		public IMobileDevice Connect()
		{
			Plug();
			Assert.True(Device.Connect(), "the phone did not connect");
			// The device info is loaded on connecting, as ConnectController.OnConnected does.
			((IMobileReadSync)Device.DeviceInfo).Load(null, null).WaitDone();
			return Device;
		}

		public static string Adb(string args, int adbServerPort = 0)
		{
			var info = new ProcessStartInfo("/usr/bin/adb", args) { UseShellExecute = false, RedirectStandardOutput = true };
			if (adbServerPort != 0)
				info.EnvironmentVariables["ANDROID_ADB_SERVER_PORT"] = adbServerPort.ToString();
			var p = Process.Start(info);
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		/// <summary>
		/// Unplugs the phone: its process ends and it leaves adb.
		/// </summary>
		public void Unplug()
		{
			if (!process.HasExited)
			{
				Process.Start("kill", "-TERM " + process.Id).WaitForExit();
				process.WaitForExit(10000);
			}
		}

		public void Dispose()
		{
			if (Device != null)
			{
				Device.DisConnect();
				DeviceManager.OnDeviceArrival(Serial, "null", 0x18d1, 0x4ee7, Serial, false);
				// Disposed here, so that no finalizer runs adb while the test domain unloads.
				((IDisposable)Device).Dispose();
			}
			Unplug();
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}
}
