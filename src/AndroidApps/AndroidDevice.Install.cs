/*
 * Installs an APK on an Android device through adb, as a task whose work is run by its AsyncTask
 * base. AppInstallTask.Work checks the local file, copies it to a temporary .apk when its path or
 * name is flagged, builds an adb install command, and polls the running process to report progress
 * based on elapsed time. It then sorts the text output into an error code and error text. The
 * OnSyncCompleted overloads carry each outcome to the completed handler, then the caller's
 * handler, then the base Complete. ShellAppInstallTask instead hands a path to the package manager
 * on the device through adb shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;

namespace AndroidApps
{
    /// <summary>
    /// Task of install app, synchronously or asynchronously.
    /// </summary>
    internal class AppInstallTask : ZALRELIN.Device.AsyncTask
    {
        protected ZALRELIN.Device.Android.AndroidDevice Device;
        private string apkPath;
        /// <summary>
        /// Read from DeviceInfo.PSN when the task is built; when it is null, Work runs no command
        /// at all.
        /// </summary>
        private string deviceSerial;
        private ZALRELIN.Device.AppInstallMedia installMedia;
        /// <summary>
        /// Both handlers receive the same event args; completedHandler is invoked first, then
        /// callerCompletedHandler.
        /// </summary>
        private SyncCompletedHandler completedHandler;
        private SyncCompletedHandler callerCompletedHandler;
        /// <summary>
        /// Adds the -r flag to the install command when true.
        /// </summary>
        private bool reinstall;

        /// <summary>
        /// Holds the running adb process only while it runs, so Cancel can stop it; it is null
        /// before and after.
        /// </summary>
        private ZALRELIN.Common.AsyncExecuteProcessTask currentProcessTask;

        /// <summary>
        /// The constructor reads device.DeviceInfo.PSN, so both device and its DeviceInfo must be
        /// non-null when the task is created.
        /// </summary>
        internal AppInstallTask(ZALRELIN.Device.Android.AndroidDevice device, string apkPath, ZALRELIN.Device.AppInstallMedia installMedia, bool reinstall, SyncCompletedHandler completedHandler, SyncCompletedHandler callerCompletedHandler, object userState)
            : base(false, userState)
        {
            this.Device = device;
            this.reinstall = reinstall;
            this.apkPath = apkPath;
            this.installMedia = installMedia;
            deviceSerial = device.DeviceInfo.PSN;
            this.completedHandler = completedHandler;
            this.callerCompletedHandler = callerCompletedHandler;
        }

        protected string ApkPath
        {
            get { return apkPath; }
        }

        protected string DeviceSerial
        {
            get { return deviceSerial; }
        }

        protected ZALRELIN.Device.AppInstallMedia InstallMedia
        {
            get { return installMedia; }
        }

        protected ZALRELIN.Common.AsyncExecuteProcessTask CurrentProcessTask
        {
            get { return currentProcessTask; }
            set { currentProcessTask = value; }
        }

        /// <summary>
        /// Stops the running adb process, if there is one, before the base cancel.
        /// </summary>
        public override void Cancel()
        {
            if (currentProcessTask != null)
                currentProcessTask.Cancel();
            base.Cancel();
        }

        /// <summary>
        /// Returns IsSucceed from the base, which the OnSyncCompleted chain sets through Complete.
        /// When deviceSerial is null, no completion is raised.
        /// </summary>
        protected override bool Work()
        {
            SetProgress(0);
            if (deviceSerial != null)
            {
                FileInfo fileInfo = new FileInfo(apkPath);
                // A missing or empty APK fails at once. Progress is set to 100 first so listeners
                // see the task as finished. The length check also keeps the progress divisor below
                // from being zero.
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    SetProgress(100);
                    OnSyncCompleted(SyncResult.Failed);
                    return false;
                }

                bool containsNonUnicode = false;
                string unicodeAppPath = apkPath;
                // The path is copied when the helper flags it, or when any character of the file
                // name is above 255; a name with a CJK character triggers the copy, while a
                // Latin-1 name does not.
                containsNonUnicode = ZALRELIN.Common.Utils.CheckFileNameHasRisk(apkPath);
                if (!containsNonUnicode)
                {
                    string name = fileInfo.Name;
                    for (int i = 0; i < name.Length; i++)
                    {
                        char c = name[i];
                        if (c > 255)
                        {
                            containsNonUnicode = true;
                            break;
                        }
                    }
                }

                string appPath = apkPath;
                if (containsNonUnicode)
                {
                    #region Copy Apk to TempPath

                    // GetTempFileName creates an empty .tmp file to reserve a unique name. That
                    // file is deleted, and only its name is reused with an .apk extension. The
                    // copy overwrites any file already at that path. This copy sits outside the
                    // try below, so its exceptions reach the caller.
                    string tempFile = System.IO.Path.GetTempFileName();
                    System.IO.File.Delete(tempFile);
                    appPath = Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(tempFile, "apk"));
                    System.IO.File.Copy(apkPath, appPath, true);
                    #endregion
                }

                // The length of the file actually sent, which is the copy when one was made, sets
                // the pace of the progress estimate.
                fileInfo = new FileInfo(appPath);
                long fileLength = fileInfo.Length;
                int startTick = Environment.TickCount;
                try
                {
                    StringBuilder errorBuilder = new StringBuilder();
                    // With reinstall set and SD media, the command becomes: install  -r  -s
                    // "path". Otherwise the path is appended alone, quoted so that spaces in it
                    // survive.
                    string command = "install ";
                    if (reinstall)
                    {
                        command += " -r ";
                    }
                    if (installMedia == AppInstallMedia.SD)
                    {
                        command += " -s \"" + appPath + "\"";
                    }
                    else
                    {
                        command += " \"" + appPath + "\"";
                    }
                    string result = string.Empty;
                    errorBuilder.Length = 0;

                    AsyncExecuteProcessTask t = null;
                    // The running process comes back through t. When t is null, result stays empty
                    // and the parsing below ends in Failed.
                    string r = AdbHelper.ExecuteAdbCmd(Device, command,
                        deviceSerial, true, null, null, out t);

                    if (t != null)
                    {
                        currentProcessTask = t;
                        t.NewOutputLine += new ZALRELIN.Common.AsyncExecuteCompletedEventHandler(OnNewOutputLine);
                        while (!t.IsCompleted)
                        {
                            // Elapsed milliseconds times 60000 divided by the byte count, computed
                            // in long arithmetic. For a 6,000,000-byte file after 5000 ms this
                            // gives 5000 * 60000 / 6000000 = 50. The value is capped at 90 so that
                            // only a success reaches 100.
                            int progress = (int)((Environment.TickCount - startTick) * 60000L / fileLength);
                            progress = Math.Min(90, progress);
                            SetProgress(progress);
                            t.WaitDone(200);
                        }
                        result = t.ResultStr;
                    }
                    // Cleared once the process is done, so a later Cancel no longer targets a
                    // finished process.
                    currentProcessTask = null;

                    Trace.WriteLine("ADB install App: " + result);
                    if (result != null)
                    {
                        // Lowercased here, so every later comparison works on lowercase text.
                        result = result.Trim().ToLower();
                        // These whole-output checks run in order, and the first match wins. Device
                        // offline, device not found, a daemon connection failure and a failed copy
                        // each end the task as Failed before any line parsing.
                        if (result.Contains("device offline"))
                        {
                            ErrorText = "device offline";
                            ErrorCode = (int)AndroidAppInstallErrorCode.DeviceOffline;

                            OnSyncCompleted(SyncResult.Failed);
                            return false;
                        }
                        else if (result.Contains("device not found"))
                        {
                            ErrorText = "device not found";
                            ErrorCode = (int)AndroidAppInstallErrorCode.DeviceNotExists;

                            OnSyncCompleted(SyncResult.Failed);
                            return false;
                        }
                        else if (result.Contains("cannot connect to daemon"))
                        {
                            result = "protocol failure";
                            OnSyncCompleted(SyncResult.Failed);
                            return false;
                        }
                        else if(result.Contains("failed to copy"))
                        {
                            // Only these two copy errors set ErrorText and ErrorCode. Any other
                            // copy failure keeps whatever values they already held.
                            if (result.Contains("permission denied"))
                            {
                                ErrorText = "permission denied";
                                ErrorCode = (int)AndroidAppInstallErrorCode.PermissionDenied;
                            }
                            else if (result.Contains("no space left on device"))
                            {
                                ErrorText = "Insufficient storage space";
                                ErrorCode = (int)AndroidAppInstallErrorCode.InsufficientStorage;
                            }
                            OnSyncCompleted(SyncResult.Failed);
                            return false;
                        }


                        // Each line is examined in order. The first line starting with success or
                        // failure decides the outcome, and later lines are ignored.
                        string[] messages = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string s in messages)
                        {
                            if (s.StartsWith("success", StringComparison.CurrentCultureIgnoreCase))
                            {
                                OnSyncCompleted(SyncResult.Success);
                                return true;
                            }
                            else if (s.StartsWith("failure "))
                            {
                                // For the line failure [install_failed_already_exists], this
                                // yields install_failed_already_exists, and ErrorText becomes
                                // install failed already exists.
                                string errorCode = s.Substring("failure ".Length).TrimStart('[').TrimEnd(']', '\r');

                                ErrorText = errorCode.Replace('_', ' ');
                                if (!string.IsNullOrEmpty(errorCode))
                                {
                                    // The prefixes are stripped case-insensitively, and the
                                    // underscores are then removed. The example above becomes
                                    // alreadyexists, ready for a case-insensitive enum name match.
                                    if (errorCode.StartsWith("INSTALL_PARSE_FAILED_", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        errorCode = errorCode.Substring("INSTALL_PARSE_FAILED_".Length);
                                    }
                                    if (errorCode.StartsWith("INSTALL_FAILED_", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        errorCode = errorCode.Substring("INSTALL_FAILED_".Length);
                                    }
                                    if (errorCode.StartsWith("INSTALL_", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        errorCode = errorCode.Substring("INSTALL_".Length);
                                    }
                                    errorCode = errorCode.Replace("_", string.Empty);
                                }

                                try
                                {
                                    // Enum.Parse throws when no member name matches, and the catch
                                    // turns that into Unknown.
                                    ErrorCode = (int)(AndroidAppInstallErrorCode)Enum.Parse(typeof(AndroidAppInstallErrorCode), errorCode, true);
                                }
                                catch
                                {
                                    ErrorCode = (int)AndroidAppInstallErrorCode.Unknown;
                                }

                                errorBuilder.Append(ErrorText);
                                break;

                            }
                            else if (s.StartsWith("failed to copy"))
                            {
                                errorBuilder.Append("Insufficient Storage");
                                ErrorCode = (int)AndroidAppInstallErrorCode.InsufficientStorage;
                                break;
                            }
                        }
                        if (errorBuilder.Length > 0)
                        {
                            result = errorBuilder.ToString();
                        }
                        else if (!result.Contains("failure"))
                        {
                            result = string.Empty;
                        }
                    }
                    // Reached when no line reported success, whether or not a failure reason was
                    // found.
                    OnSyncCompleted(SyncResult.Failed);
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while running or parsing the command end the task as
                    // Failed, and the exception is carried in the event args.
                    OnSyncCompleted(SyncResult.Failed, ex);
                }
                finally
                {
                    // Deletes only a temporary copy, never the caller's APK. A failed delete is
                    // only traced, so it cannot change the result.
                    if (appPath != apkPath && System.IO.File.Exists(appPath))
                    {
                        try
                        {
                            System.IO.File.Delete(appPath);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Delete temp Apk Error: " + ex.Message);
                        }
                    }
                }
            }

            return IsSucceed;
        }

        /// <summary>
        /// Called for each output line. When adb prints that it is waiting for a device, the
        /// process is cancelled instead of blocking until a device appears.
        /// </summary>
        private void OnNewOutputLine(object sender, ZALRELIN.Common.AsyncExecuteCompletedEventArgs e)
        {
            if (currentProcessTask != null)
            {
                if (e.Result.Trim() == "- waiting for device -")
                    currentProcessTask.Cancel();
            }
        }

        protected void OnSyncCompleted(ZALRELIN.Device.SyncResult result)
        {
            OnSyncCompleted(result, null);
        }

        /// <summary>
        /// ErrorCode and ErrorText are read at the moment of this call, so callers set them
        /// beforehand.
        /// </summary>
        protected void OnSyncCompleted(ZALRELIN.Device.SyncResult result, Exception exception)
        {
            OnSyncCompleted(new ZALRELIN.Device.SyncCompletedEventArgs(AsyncState, null, result,ErrorCode, ErrorText, exception));
        }

        /// <summary>
        /// A success sets progress to 100 before either handler runs. Both handlers run before
        /// base.Complete marks the task done.
        /// </summary>
        protected virtual void OnSyncCompleted(ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == ZALRELIN.Device.SyncResult.Success)
                SetProgress(100);
            if (completedHandler != null)
                completedHandler.Invoke(this, e);
            if (callerCompletedHandler != null)
                callerCompletedHandler.Invoke(this, e);
            base.Complete(e.Result == ZALRELIN.Device.SyncResult.Success);
        }
    }

    /// <summary>
    /// Always passes reinstall as true to the base. It does no local file check and makes no
    /// temporary copy, because the path is handed to the package manager on the device.
    /// </summary>
    internal class ShellAppInstallTask : AppInstallTask
    {
        /// <summary>
        /// Used only as the divisor for the progress estimate. A value of zero or less also skips
        /// reading the process output.
        /// </summary>
        private long apkSize;

        internal ShellAppInstallTask(ZALRELIN.Device.Android.AndroidDevice device, string apkPath, ZALRELIN.Device.AppInstallMedia installMedia, long apkSize, SyncCompletedHandler completedHandler, SyncCompletedHandler callerCompletedHandler, object userState)
            : base(device, apkPath, installMedia, true, completedHandler, callerCompletedHandler, userState)
        {
            this.apkSize = apkSize;
        }

        protected override void Work(object userState)
        {
            SetProgress(0);
            if (DeviceSerial != null)
            {
                int startTick = Environment.TickCount;
                try
                {
                    StringBuilder errorBuilder = new StringBuilder();
                    // SD media adds -s, Memory adds -f, and any other media adds no location flag.
                    // For SD the command becomes: shell pm install -r  -s "path".
                    string command = "shell pm install -r ";
                    if (InstallMedia == AppInstallMedia.SD)
                    {
                        command += " -s \"" + ApkPath + "\"";
                    }
                    else if (InstallMedia == AppInstallMedia.Memory)
                    {
                        command += " -f \"" + ApkPath + "\"";
                    }
                    else
                    {
                        command += " \"" + ApkPath + "\"";
                    }
                    string result = string.Empty;
                    errorBuilder.Length = 0;
                    AsyncExecuteProcessTask task = null;
                    string output = AdbHelper.ExecuteAdbCmd(Device, command, DeviceSerial, true, null, null, out task);

                    // Output is read only when a task came back and apkSize is positive. Otherwise
                    // result stays empty, and the checks below end in Failed.
                    if (task != null && apkSize > 0)
                    {
                        CurrentProcessTask = task;
                        while (!task.IsCompleted)
                        {
                            // This uses the same pacing as the adb install above: elapsed ms *
                            // 60000 / apkSize, capped at 90.
                            int progress = (int)((Environment.TickCount - startTick) * 60000L / apkSize);
                            progress = Math.Min(90, progress);
                            SetProgress(progress);
                            task.WaitDone(200);
                        }
                        // The adb output is kept in result for the checks below.
                        result = task.ResultStr;
                    }
                    CurrentProcessTask = null;

                    Trace.WriteLine("ADB move App place : " + result);
                    if (result != null)
                    {
                        result = result.ToLower();
                        if (result.Contains("device offline"))
                        {
                            // Offline output is raised as an exception and caught below, so the
                            // completion event carries it.
                            throw new AdbDeviceOfflineException();
                        }
                        else if (result.Contains("success"))
                        {
                            OnSyncCompleted(SyncResult.Success);
                            return;
                        }

                        string[] messages = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string s in messages)
                        {
                            if (s.StartsWith("failure "))
                            {
                                // Keeps the text inside the brackets of the first failure line.
                                // For failure [install_failed_invalid_uri], this gives
                                // install_failed_invalid_uri.
                                errorBuilder.Append(s.Substring("failure ".Length).TrimStart('[').TrimEnd(']'));
                                break;
                            }
                        }
                        if (errorBuilder.Length > 0)
                            result = errorBuilder.ToString();
                    }
                    OnSyncCompleted(SyncResult.Failed);
                }
                catch (AdbDeviceOfflineException ex)
                {
                    // Only the offline exception is caught here; any other exception leaves this
                    // method without raising completion.
                    OnSyncCompleted(SyncResult.Failed, ex);
                }
            }
        }

    }
}
