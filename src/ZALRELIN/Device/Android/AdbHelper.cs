/*
 * Wraps the adb executable for the rest of the device code. Every command is started through
 * ExecuteAdbCmd, which prefixes the device serial and registers the process task with an optional
 * task manager so it can be cancelled. Execute adds output checks on top, mapping offline or auth
 * replies to exceptions and rerunning a command after adb server trouble. Higher-level helpers
 * parse the devices listing, add and remove port forwards, start activities and uninstall
 * packages, while the kill helpers end stray adb processes when the server misbehaves. Install,
 * uninstall and move operations are handed to task objects that are started before being returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using AndroidApps;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
	internal static class AdbHelper
	{
		/// <summary>
		/// Default wait in milliseconds for the Execute overloads without a timeout and for
		/// KillADBServer.
		/// </summary>
		private static int _Timeout = 20000;

		/// <summary>
		/// Serializes the port-picking Forward so two callers cannot pick and forward the same
		/// local port at the same time.
		/// </summary>
		private static readonly object forwardSyncobj = new object();

		public static string ADBPath
		{
			get
			{
				return ZalrelinConfig.AppConfig.Drivers.ADBPath;
			}
		}

		/// <summary>
		/// Wraps the value in single quotes for the device shell, and each embedded quote becomes
		/// '\'' so a'b turns into 'a'\''b'. Null is returned unchanged.
		/// </summary>
		internal static string QuoteShellArg(string value)
		{
			if (value == null)
			{
				return value;
			}
			return "'" + value.Replace("'", "'\\''") + "'";
		}

		public static string Execute(ICancelTaskMgr taskMgr, string cmd, string deviceSN)
		{
			return Execute(taskMgr, cmd, deviceSN, _Timeout, false);
		}

		public static string Execute(ICancelTaskMgr taskMgr, string cmd, string deviceSN, bool waitResult)
		{
			return Execute(taskMgr, cmd, deviceSN, _Timeout, waitResult);
		}

		public static string Execute(ICancelTaskMgr taskMgr, string cmd, string deviceSN, int timeout, bool waitResult)
		{
			string result = ExecuteAdbCmd(taskMgr, cmd, deviceSN, timeout, waitResult);
			// The auth phrase is tested first because 'device offline' is a substring of it, so
			// this order decides which exception is thrown.
			string lowerResult = result.ToLower();
			if (lowerResult.Contains("device offline auth"))
			{
				RetryAuth(taskMgr, deviceSN);
				throw new DeviceNeedAuthException();
			}
			if (lowerResult.Contains("device offline"))
			{
				throw new AdbDeviceOfflineException();
			}
			// Either phrase means adb is killed and the command is run again; the retry's output
			// is returned.
			if (lowerResult.Contains("adb server didn't ack") || lowerResult.Contains("adb server is out of date.  killing"))
			{
				KillAllAdbs();
				result = Execute(taskMgr, cmd, deviceSN, timeout, waitResult);
			}
			// Like the check above, this reads the first run's lowercased output, not the retry's.
			// start-server is excluded so a server start is not rerun on its own startup message.
			if (cmd != "start-server" && lowerResult.Contains("daemon started successfully") && lowerResult.Contains("error"))
			{
				result = Execute(taskMgr, cmd, deviceSN, timeout, waitResult);
			}
			return result;
		}

		public static string ExecuteAdbCmd(ICancelTaskMgr taskMgr, string cmd, string deviceSN, int msec, bool waitResult)
		{
			AsyncExecuteProcessTask task;
			ExecuteAdbCmd(taskMgr, cmd, deviceSN, true, null, null, out task);
			int tickCount = Environment.TickCount;
			// WaitDone gets the full budget, and with waitResult only the remaining time goes to
			// WaitResult: msec 20000 with WaitDone taking 5000 leaves 15000. A non-positive msec
			// is passed through unchanged.
			task.WaitDone(msec);
			if (waitResult)
			{
				if (msec > 0)
				{
					msec -= Environment.TickCount - tickCount;
					msec = Math.Max(0, msec);
				}
				task.WaitResult(msec);
			}
			string resultStr = task.ResultStr;
			if (taskMgr != null)
			{
				// The task is finished here, so it is withdrawn from the manager's cancellation
				// before being disposed.
				taskMgr.WorkingTask = null;
			}
			task.Dispose();
			Trace.WriteIf(ZalrelinConfig.AppConfig.Logger.AdbLog, resultStr);
			return resultStr;
		}

		public static string ExecuteAdbCmd(ICancelTaskMgr taskMgr, string cmd, string deviceSN, bool synchronous, AsyncExecuteCompletedEventHandler completed, object userState, out AsyncExecuteProcessTask task)
		{
			if (string.IsNullOrEmpty(cmd))
			{
				throw new CommandNotExecutableException(cmd);
			}
			if (!HasAdb())
			{
				throw new AdbNotFoundException();
			}
			if (!string.IsNullOrEmpty(deviceSN))
			{
				// A null or empty serial leaves the command global, as for devices, start-server
				// and kill-server.
				cmd = "-s " + deviceSN + " " + cmd;
			}
			if (ZalrelinConfig.AppConfig.Logger.AdbLog)
			{
				Trace.WriteLine("adb " + cmd);
			}
			task = new AsyncExecuteProcessTask(completed, synchronous, userState);
			if (taskMgr != null)
			{
				taskMgr.WorkingTask = task;
			}
			task.Start(new ProcessStartInfo(ZalrelinConfig.AppConfig.Drivers.ADBPath, cmd));
			// Returns right after Start; callers that need the finished output wait on the task
			// they receive.
			return task.ResultStr;
		}

		private static string[] AdbDevicesOutputSplit(string strAll)
		{
			// Example: 'List of devices attached\r\nABC\tdevice\r\n\r\n' first loses the blank
			// line's newline-return pair, then the trailing CRLF. It splits into 'List of devices
			// attached\r' and 'ABC\tdevice'; lines before the last may keep a trailing carriage
			// return.
			string pattern = "\\n\\s*\\r";
			string input = new Regex(pattern).Replace(strAll, string.Empty);
			pattern = "[\\s]*\\r\\n$";
			Regex regex = new Regex(pattern);
			string text = regex.Replace(input, string.Empty);
			char[] separator = new char[1]
			{
				'\n'
			};
			return text.Split(separator);
		}

		public static void ExportPacket(string packetName, string destPath, string deviceSN)
		{
			string cmd = $"shell pm path {QuoteShellArg(packetName)}";
			string text = Execute(null, cmd, deviceSN, true);
			char[] separator = new char[1]
			{
				':'
			};
			string[] array = text.Split(separator);
			if (array.Length == 2)
			{
				// pm path replies with 'package:' followed by the path. The reply is used only
				// when it splits into exactly two parts on ':', and its line ending is trimmed
				// before the pull.
				string text2 = array[1].TrimEnd('\r', '\n');
				cmd = string.Format("pull {0} \"{1}\"", text2, destPath);
				Execute(null, cmd, deviceSN, true);
			}
		}

		public static string[] GetAdbDevices()
		{
			return GetAdbUsbDevices();
		}

		public static string[] GetAdbUsbDevices()
		{
			bool flag = true;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			while (true)
			{
				string text = Execute(null, "devices", null);
				if (string.IsNullOrEmpty(text))
				{
					return new string[0];
				}
				string[] array = AdbDevicesOutputSplit(text);
				// Matches a trailing state word so Replace leaves only the serial; lines ending in
				// other states are skipped.
				string pattern = "(\\toffline[\\r]?$)|(\\t*device[\\r]?$)|(\\t*auth[\\r]?$)|(\\t*unauthorized[\\r]?$)";
				Regex regex = new Regex(pattern);
				bool restart = false;
				// Index 0 is the listing's header line.
				for (int i = 1; i < array.Length; i++)
				{
					if (regex.IsMatch(array[i]))
					{
						string text2 = regex.Replace(array[i], string.Empty);
						// A serial seen twice on the first pass makes this method kill adb
						// processes and read the listing again, only once. On the second pass
						// duplicates are just skipped.
						if (!dictionary.ContainsKey(text2))
						{
							dictionary.Add(text2, null);
						}
						else if (flag)
						{
							flag = false;
							dictionary.Clear();
							KillAllAdbs();
							restart = true;
							break;
						}
					}
				}
				if (restart)
				{
					continue;
				}
				string[] array2 = new string[dictionary.Count];
				dictionary.Keys.CopyTo(array2, 0);
				return array2;
			}
		}

		public static string GetDeviceState(ICancelTaskMgr taskMgr, string deviceSn)
		{
			string cmd = "devices";
			string text = Execute(taskMgr, cmd, null);
			if (!string.IsNullOrEmpty(text))
			{
				char[] separator = new char[2]
				{
					'\r',
					'\n'
				};
				string[] array = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				foreach (string text2 in array)
				{
					char[] separator2 = new char[1]
					{
						'\t'
					};
					string[] array2 = text2.Split(separator2, StringSplitOptions.RemoveEmptyEntries);
					// Only 'serial, tab, state' lines qualify, which skips the header. The serial
					// compares case-insensitively, and the state comes back lowercase, or empty
					// when the serial is not listed.
					if (array2.Length == 2)
					{
						string a = array2[0];
						string b = array2[1];
						if (string.Equals(a, deviceSn, StringComparison.CurrentCultureIgnoreCase))
						{
							return b.ToLower();
						}
					}
				}
			}
			return string.Empty;
		}

		public static bool IsDeviceExists(string deviceSn)
		{
			// Runs the devices listing directly, bypassing HasAdb and Execute's output checks; a
			// serial listed in any state counts as present.
			AsyncExecuteProcessTask asyncExecuteProcessTask = new AsyncExecuteProcessTask(null, true, null);
			asyncExecuteProcessTask.Start(new ProcessStartInfo(ZalrelinConfig.AppConfig.Drivers.ADBPath, "devices"));
			string resultStr = asyncExecuteProcessTask.ResultStr;
			if (!string.IsNullOrEmpty(resultStr))
			{
				char[] separator = new char[2]
				{
					'\r',
					'\n'
				};
				string[] array = resultStr.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				foreach (string text in array)
				{
					char[] separator2 = new char[1]
					{
						'\t'
					};
					string[] array2 = text.Split(separator2, StringSplitOptions.RemoveEmptyEntries);
					if (array2.Length == 2)
					{
						string a = array2[0];
						string text2 = array2[1];
						if (string.Equals(a, deviceSn, StringComparison.CurrentCultureIgnoreCase))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private static int FindAvaliablePort(int startPort, int endPort)
		{
			// The end port is exclusive, so with 65535 as the end the last port tried is 65534.
			// When no port is free, ArgumentOutOfRangeException is thrown.
			for (int i = startPort; i < endPort; i++)
			{
				if (PortIsAvailable(i))
				{
					return i;
				}
			}
			throw new ArgumentOutOfRangeException("Port");
		}

		private static bool PortIsAvailable(int port)
		{
			bool result = true;
			AsyncExecuteProcessTask asyncExecuteProcessTask = new AsyncExecuteProcessTask(null, true, null);
			asyncExecuteProcessTask.Start(new ProcessStartInfo("netstat", "-anp tcp"));
			// Substring test over netstat's whole output: port 80 reads as taken whenever '80'
			// appears anywhere, as in 8080 or an address, so it errs toward busy. Each call runs
			// netstat again.
			if (asyncExecuteProcessTask.ResultStr.Contains(port.ToString()))
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// A localPort of 0 first tries 7767 when no other phone holds it. Otherwise, or if that fails, it scans upward for a
		/// port netstat reports free and forwards it. Each adb failure moves on to the next port.
		/// On success localPort holds the port used. Device offline still throws out of the loop.
		/// </summary>
		public static bool Forward(ICancelTaskMgr taskMgr, ref int localPort, int remotePort, string deviceSN)
		{
			bool result = false;
			Monitor.Enter(forwardSyncobj);
			try
			{
				if (localPort == 0)
				{
					localPort = 7767;
					if (PortIsAvailable(localPort) && Forward(taskMgr, localPort, remotePort, deviceSN))
					{
						return true;
					}
				}
				// Scanning starts from the given port, or from 7767 when 0 was passed. The loop
				// ends only on success or when FindAvaliablePort throws.
				int num = localPort;
				do
				{
					num = FindAvaliablePort(num, 65535);
					result = Forward(taskMgr, num, remotePort, deviceSN);
					if (result)
					{
						localPort = num;
					}
					else
					{
						num++;
					}
				}
				while (!result);
			}
			finally
			{
				Monitor.Exit(forwardSyncobj);
			}
			return result;
		}

		public static bool Forward(ICancelTaskMgr taskMgr, int remotePort, string deviceSN)
		{
			// Uses the same port number on both ends.
			return Forward(taskMgr, remotePort, remotePort, deviceSN);
		}

		public static bool Forward(ICancelTaskMgr taskMgr, int localPort, int remotePort, string deviceSN)
		{
			string cmd = "forward tcp:" + localPort + " tcp:" + remotePort;
			string text = Execute(taskMgr, cmd, deviceSN);
			Trace.WriteLine("ADB Forward : " + remotePort + " " + text);
			if (text != null && text.ToLower().Contains("device offline"))
			{
				throw new AdbDeviceOfflineException();
			}
			// Null or an 'error:' reply counts as failure, which makes the port-scanning Forward
			// move on to the next port.
			if (text == null || text.ToLower().Contains("error:"))
			{
				return false;
			}
			return true;
		}

		public static bool UnForward(ICancelTaskMgr taskMgr, int localPort, string deviceSN)
		{
			// Same reply handling as Forward: offline throws, and null or an 'error:' reply
			// returns false.
			string cmd = $"forward --remove tcp:{localPort}";
			string text = Execute(taskMgr, cmd, deviceSN);
			Trace.WriteLine("ADB UnForward : " + localPort + " " + text);
			if (text != null && text.ToLower().Contains("device offline"))
			{
				throw new AdbDeviceOfflineException();
			}
			if (text == null || text.ToLower().Contains("error:"))
			{
				return false;
			}
			return true;
		}

		public static void KillADBServer()
		{
			// Uses the timed ExecuteAdbCmd, so Execute's offline and retry handling does not
			// apply. The empty serial adds no -s prefix.
			ExecuteAdbCmd(null, "kill-server", string.Empty, _Timeout, false);
		}

		public static void KillAllAdbs()
		{
			KillAdbs();
		}

		private static void KillAdbProcessByName()
		{
			// Ends processes with these two exact names; errors from each kill are only logged.
			Process[] processesByName = Process.GetProcessesByName("wandoujia2");
			foreach (Process p in processesByName)
			{
				KillProcess(p, null);
			}
			processesByName = Process.GetProcessesByName("wandoujia_helper");
			foreach (Process p2 in processesByName)
			{
				KillProcess(p2, null);
			}
		}

		private static void KillProcess(Process p, string name)
		{
			// The name argument is discarded, so the logged name is the process's own name if it
			// could be read before the failure.
			name = string.Empty;
			try
			{
				if (!p.HasExited)
				{
					if (string.IsNullOrEmpty(name))
					{
						name = p.ProcessName;
					}
					p.Kill();
					p.Dispose();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"Kill adb process {name} Error:" + ex.Message);
			}
		}

		private static void KillAdbs()
		{
			Process[] processes = Process.GetProcesses();
			foreach (Process process in processes)
			{
				string text = string.Empty;
				try
				{
					text = process.ProcessName;
					// Processes with ids of 10 or below are left alone.
					if (process.Id > 10 && !process.HasExited)
					{
						if (NotDecodingProcess(process))
						{
							KillProcess(process, text);
						}
					}
					Console.Write(text);
					// Any process whose name contains 'adb' (case-sensitive) is killed, which
					// includes the adb server.
					if (text.Contains("adb"))
					{
						KillProcess(process, text);
					}
				}
				catch (Win32Exception ex)
				{
					// Native error 5 is access denied, common for system processes, and is not
					// logged.
					if (ex.NativeErrorCode != 5)
					{
						Trace.WriteLine($"Access process {text} Error:" + ex.Message);
					}
				}
				catch (Exception ex2)
				{
					Trace.WriteLine($"Access process {text} Error:" + ex2.Message);
				}
			}
		}

		private static bool NotDecodingProcess(Process p)
		{
			return false;
		}

		public static UninstallAppTask UnInstallApp(AndroidDevice device, string pkg, bool keepData, SyncCompletedHandler completed, object userState)
		{
			// The device serves as the cancel manager and its PSN as the serial; the task is
			// already running when returned.
			UninstallAppTask uninstallTask = new UninstallAppTask(device, pkg, device.DeviceInfo.PSN, keepData, completed, userState);
			uninstallTask.Start();
			return uninstallTask;
		}

		public static AppInstallTask InstallApp(AndroidDevice device, string pkg, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, SyncCompletedHandler completed2, object userState)
		{
			AppInstallTask installTask = new AppInstallTask(device, pkg, appInstallMedia, overwrite, completed, completed2, userState);
			installTask.Start();
			return installTask;
		}

		public static ShellAppInstallTask MoveAppPlace(AndroidDevice device, string pkg, AppInstallMedia moveAppDestMedia, long appSize, SyncCompletedHandler completed, SyncCompletedHandler completed2, object userState)
		{
			ShellAppInstallTask moveTask = new ShellAppInstallTask(device, pkg, moveAppDestMedia, appSize, completed, completed2, userState);
			moveTask.Start();
			return moveTask;
		}

		private static bool HasAdb()
		{
			return File.Exists(ADBPath);
		}

		public static bool RestartADB(ICancelTaskMgr taskmgr)
		{
			// Both outputs are ignored; true is returned whenever neither call throws.
			Execute(taskmgr, "kill-server", null);
			Execute(taskmgr, "start-server", null);
			return true;
		}

		public static void StartADB(ICancelTaskMgr taskmgr)
		{
			Execute(taskmgr, "start-server", null);
		}

		public static IAsyncTask WaitForDevice(ICancelTaskMgr taskmgr, string deviceSN, AsyncExecuteCompletedEventHandler completed, object userState)
		{
			StartADB(taskmgr);
			AsyncExecuteProcessTask task;
			// Started asynchronously, so completed fires later, when the command ends.
			ExecuteAdbCmd(taskmgr, "wait-for-device", deviceSN, false, completed, userState, out task);
			return task;
		}

		public static IAsyncTask WaitForDevice(ICancelTaskMgr taskmgr, string deviceSN, SyncCompletedHandler completed, object userState)
		{
			SyncCallbackState state = new SyncCallbackState(completed, userState);
			try
			{
				// Adapts the process callback: cancelled maps to Cancelled, any non-empty output
				// to Failed, and empty output to Success. The state object travels as the task's
				// user state.
				return WaitForDevice(taskmgr, deviceSN, delegate(object sender, AsyncExecuteCompletedEventArgs e)
				{
					SyncCallbackState callbackState = (SyncCallbackState)e.UserState;
					if (callbackState.callback != null)
					{
						SyncResult result = SyncResult.Success;
						if (e.Cancelled)
						{
							result = SyncResult.Cancelled;
						}
						else if (!string.IsNullOrEmpty(e.Result))
						{
							result = SyncResult.Failed;
						}
						callbackState.callback(sender, new SyncCompletedEventArgs(callbackState.userState, result, 0, string.Empty));
					}
				}, state);
			}
			catch (Exception ex)
			{
				// Errors while starting, such as a missing adb executable, become a dummy task
				// instead of an exception.
				Trace.WriteLine("WaitForDevice Error:" + ex.Message);
				return new DummyAsyncTask(false, completed, userState);
			}
		}

		public static string GetState(ICancelTaskMgr taskmgr, string deviceSN)
		{
			return Execute(taskmgr, "get-state", deviceSN, true).ToLower();
		}

		public static StartUpResult StartUp(ICancelTaskMgr taskmgr, string intent, string deviceSN)
		{
			string cmd = "shell am start -n " + QuoteShellArg(intent);
			bool flag = true;
			while (true)
			{
				// At most two passes: success needs non-empty output without 'error', and
				// otherwise known error texts map to exceptions.
				string text = Execute(taskmgr, cmd, deviceSN, true).ToLower();
				if (!string.IsNullOrEmpty(text) && !text.Contains("error"))
				{
					break;
				}
				string state = GetState(taskmgr, deviceSN);
				if (state == "auth")
				{
					RetryAuth(taskmgr, deviceSN);
					throw new DeviceNeedAuthException();
				}
				if (text.Contains("device unauthorized"))
				{
					throw new DeviceNeedAuthException();
				}
				if (text.Contains("device offline auth"))
				{
					throw new DeviceNeedAuthException();
				}
				if (text.Contains("device not found"))
				{
					KillAdbProcessByName();
					throw new DeviceNotFoundException();
				}
				if (text.Contains("does not exist"))
				{
					throw new DaemonMissingException();
				}
				// A retry happens only on the first pass and only for empty output or the 'server
				// didn't ack' message, after killing adb processes.
				if (!flag || (!(text == string.Empty) && !text.Contains("adb server didn't ack")))
				{
					return StartUpResult.Error;
				}
				KillAllAdbs();
				flag = false;
			}
			return StartUpResult.Ok;
		}

		public static bool RetryAuth(ICancelTaskMgr taskmgr, string deviceSN)
		{
			string text = Execute(taskmgr, "retry-auth", deviceSN, true).ToLower();
			// True only when the lowercased reply contains 'success'.
			return text.Contains("success");
		}

		public static bool UnInstall(ICancelTaskMgr taskmgr, string pkg, string deviceSN, bool keepData, out string str)
		{
			str = null;
			try
			{
				string text = "shell pm uninstall ";
				if (keepData)
				{
					text += " -k ";
				}
				text += QuoteShellArg(pkg);
				// Any exception from Execute, including the offline and auth ones it raises, is
				// turned into a false result.
				str = Execute(taskmgr, text, deviceSN);
			}
			catch
			{
				return false;
			}
			// These checks apply only to output that Execute returned; a reply containing
			// 'success' anywhere counts as uninstalled.
			if (str != null)
			{
				str = str.ToLower();
				if (str.Contains("device unauthorized"))
				{
					throw new DeviceNeedAuthException();
				}
				if (str.Contains("device offline"))
				{
					throw new AdbDeviceOfflineException();
				}
				if (str.Contains("device not found"))
				{
					throw new DeviceNotFoundException();
				}
				if (str.Contains("success"))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Carries the caller's handler and user state through the process task so the adapter in
		/// WaitForDevice can reach them.
		/// </summary>
		private class SyncCallbackState
		{
			public SyncCompletedHandler callback;

			public object userState;

			public SyncCallbackState(SyncCompletedHandler callback, object userState)
			{
				this.callback = callback;
				this.userState = userState;
			}
		}
	}
}
