/*
 * Removes one package from an Android device through adb as a background task, shows rough
 * progress while the command runs, and turns adb's text reply into a SyncResult plus an error code
 * and text. Work builds a pm uninstall command and starts it through AdbHelper. It then polls the
 * command until it finishes or the task is cancelled, and scans the lowercased output. Each result
 * that is reached goes through the Complete chain, which sets progress to 100, invokes the
 * supplied handler with the captured output, and then marks the base task done.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Common;

namespace AndroidApps
{
	internal class UninstallAppTask : AsyncTask
	{
		private ICancelTaskMgr _taskMgr;

		private string _pkg;

		private string _deviceSN;

		private bool _keepData;

		private SyncCompletedHandler _syncCompleted;

		/// <summary>
		/// Raw adb reply, lowercased before parsing; it is handed to the handler in every
		/// completion's event args.
		/// </summary>
		private string _output;

		public UninstallAppTask(ICancelTaskMgr taskMgr, string pkg, string deviceSN, bool keepData, SyncCompletedHandler syncCompleted, object userState) : base(false, userState)
		{
			_taskMgr = taskMgr;
			_pkg = pkg;
			_deviceSN = deviceSN;
			_keepData = keepData;
			_syncCompleted = syncCompleted;
		}

		protected override void Work(object userState)
		{
			SetProgress(0);
			// With no serial, Work returns without running adb and without calling Complete.
			if (_deviceSN != null)
			{
				int tickCount = Environment.TickCount;
				try
				{
					string command = "shell pm uninstall ";
					if (_keepData)
					{
						command += " -k ";
					}
					command += AdbHelper.QuoteShellArg(_pkg);
					AsyncExecuteProcessTask task;
					AdbHelper.ExecuteAdbCmd(_taskMgr, command, _deviceSN, true, null, null, out task);
					if (task != null)
					{
						while (!base.IsCancelled && !task.IsCompleted)
						{
							// Progress grows with elapsed time rather than real work: after 1500
							// ms it reads 50, and from 2700 ms on it stays capped at 90 until the
							// command ends.
							int percent = (int)((long)(Environment.TickCount - tickCount) * 100L / 3000L);
							percent = Math.Min(90, percent);
							SetProgress(percent);
							task.WaitDone(200);
						}
						_output = task.ResultStr;
					}
					Trace.WriteLine("ADB uninstall App: " + _output);
					if (_output != null)
					{
						// Because of this lowercasing, the checks below match 'success' and
						// 'failure ' in lower case.
						_output = _output.ToLower();
						if (_output.Contains("device offline"))
						{
							base.ErrorCode = (int)AndroidAppUninstallErrorCode.DeviceOffline;
							base.ErrorText = "device offline";
							Complete(SyncResult.Failed);
							return;
						}
						if (_output.Contains("device not found"))
						{
							base.ErrorCode = (int)AndroidAppUninstallErrorCode.DeviceNotExists;
							base.ErrorText = "device not found";
							Complete(SyncResult.Failed);
							return;
						}
						string[] lines = _output.Split(new string[1]
						{
							Environment.NewLine
						}, StringSplitOptions.RemoveEmptyEntries);
						foreach (string line in lines)
						{
							if (line.StartsWith("success", StringComparison.CurrentCultureIgnoreCase))
							{
								Complete(SyncResult.Success);
								return;
							}
							// Example: 'failure [delete_failed_internal_error]' sets ErrorText to
							// 'delete failed internal error' and tries the enum name
							// 'deletefailedinternalerror', ignoring case; an empty or unmatched
							// name gives Unknown.
							if (line.StartsWith("failure "))
							{
								string failure = line.Substring("failure ".Length);
								failure = failure.TrimStart('[').TrimEnd(']', '\r');
								base.ErrorText = failure.Replace('_', ' ');
								if (!string.IsNullOrEmpty(failure))
								{
									if (failure.StartsWith("UNINSTALL_", StringComparison.InvariantCultureIgnoreCase))
									{
										failure = failure.Substring("UNINSTALL_".Length);
									}
									failure = failure.Replace("_", string.Empty);
								}
								try
								{
									base.ErrorCode = (int)Enum.Parse(typeof(AndroidAppUninstallErrorCode), failure, true);
								}
								catch
								{
									base.ErrorCode = (int)AndroidAppUninstallErrorCode.Unknown;
								}
								break;
							}
						}
					}
					// Reached when no line starts with 'success', which includes null output and a
					// parsed failure line.
					Complete(SyncResult.Failed);
				}
				catch (AdbDeviceOfflineException exception)
				{
					Complete(SyncResult.Failed, exception);
				}
			}
		}

		protected void Complete(SyncResult result)
		{
			Complete(result, null);
		}

		protected void Complete(SyncResult result, Exception exception)
		{
			Complete(new SyncCompletedEventArgs(base.AsyncState, null, result, 0, _output, exception));
		}

		protected virtual void Complete(SyncCompletedEventArgs e)
		{
			SetProgress(100);
			if (_syncCompleted != null)
			{
				_syncCompleted.Invoke(this, e);
			}
			Complete(e.Result == SyncResult.Success);
		}
	}
}
