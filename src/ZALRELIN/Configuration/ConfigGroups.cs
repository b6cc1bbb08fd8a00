using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// adb and the phone's daemon: where they are, and where daemon updates come from.
    /// </summary>
    public class DriversConfig : ConfigGroup
    {
        internal DriversConfig(ZalrelinConfig config) : base(config, "Drivers") { }

        public string ADBPath { get { return GetPath("ADBPath"); } }

        /// <summary>
        /// The daemon APK the program installs first (downloaded updates are copied here).
        /// </summary>
        public string AppDaemonPath { get { return GetPath("AppDaemonPath"); } }

        /// <summary>
        /// The daemon APK shipped with the program, used when AppDaemonPath has none.
        /// </summary>
        public string LocalDaemonPath { get { return GetPath("LocalDaemonPath"); } }

        /// <summary>
        /// Where a downloaded daemon waits until it is applied.
        /// </summary>
        public string TempDaemonPath { get { return GetPath("TempDaemonPath"); } }

        /// <summary>
        /// Where the newest daemon's version name is read; empty means no update check.
        /// </summary>
        public string DaemonVersionNameURL { get { return GetString("DaemonVersionNameURL", string.Empty); } }

        public string DaemonDownloadURL { get { return GetString("DaemonDownloadURL", string.Empty); } }

        /// <summary>
        /// Set once a downloaded daemon waits at TempDaemonPath.
        /// </summary>
        public bool IsDaemonDownloadOK
        {
            get { return GetBool("IsDaemonDownloadOK", false); }
            set { SetBool("IsDaemonDownloadOK", value); }
        }
    }

    /// <summary>
    /// What goes to the trace log.
    /// </summary>
    public class LoggerConfig : ConfigGroup
    {
        internal LoggerConfig(ZalrelinConfig config) : base(config, "Logger") { }

        /// <summary>
        /// Log each adb command and its output.
        /// </summary>
        public bool AdbLog { get { return GetBool("AdbLog", false); } }

        /// <summary>
        /// Log the daemon session's packets in full.
        /// </summary>
        public bool SessionLog { get { return GetBool("SessionLog", false); } }

        /// <summary>
        /// Keep the Debug output.
        /// </summary>
        public bool DebugView { get { return GetBool("DebugView", false); } }

        /// <summary>
        /// Keep the Trace output (the program's log file).
        /// </summary>
        public bool TraceView { get { return GetBool("TraceView", true); } }
    }

    /// <summary>
    /// The media converter.
    /// </summary>
    public class ConverterConfig : ConfigGroup
    {
        internal ConverterConfig(ZalrelinConfig config) : base(config, "Converter") { }

        /// <summary>
        /// The folder converted files are written to.
        /// </summary>
        public string OutputDir { get { return GetPath("OutputDir"); } }
    }

    /// <summary>
    /// The program's starts: when it last started and how often it has.
    /// </summary>
    public class SystemConfig : ConfigGroup
    {
        private readonly DateTime currentStartTime = DateTime.Now;

        internal SystemConfig(ZalrelinConfig config) : base(config, "System") { }

        /// <summary>
        /// No start has been recorded before this one.
        /// </summary>
        public bool IsFirstStart { get { return GetString("LastStartTime", null) == null; } }

        public DateTime LastStartTime
        {
            get { return GetTime("LastStartTime", currentStartTime); }
            set { SetTime("LastStartTime", value); }
        }

        public DateTime CurrentStartTime { get { return currentStartTime; } }

        public int RunTimeCount
        {
            get { return GetInt("RunTimeCount", 0); }
            set { SetString("RunTimeCount", value.ToString()); }
        }
    }

    /// <summary>
    /// The program's cache folders.
    /// </summary>
    public class WorkingDirectoryConfig : ConfigGroup
    {
        internal WorkingDirectoryConfig(ZalrelinConfig config) : base(config, "WorkingDirectory") { }

        /// <summary>
        /// Where media are kept between the source and the destination.
        /// </summary>
        public string TransferCachePath { get { return GetPath("TransferCachePath"); } }

        public string iOSCachePath { get { return GetPath("iOSCachePath"); } }

        /// <summary>
        /// Where the phones' pictures are kept once downloaded.
        /// </summary>
        public string DeviceImageCachePath { get { return GetPath("DeviceImageCachePath"); } }

        /// <summary>
        /// The file in dir that caches what url names: the url's MD5, with its extension.
        /// </summary>
        public string GetCachedFileName(string dir, string url, bool createDirectory)
        {
            if (createDirectory)
                Directory.CreateDirectory(dir);
            StringBuilder name = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(url)))
                    name.Append(b.ToString("x2"));
            }
            return Path.Combine(dir, name + Path.GetExtension(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).AbsolutePath : url));
        }
    }

    /// <summary>
    /// The transfers made: when the last one ran, and which pairs of phones have been copied.
    /// </summary>
    public class PhoneTransferConfig : ConfigGroup
    {
        internal PhoneTransferConfig(ZalrelinConfig config) : base(config, "PhoneTransfer") { }

        public DateTime LastPhoneTransferTime
        {
            get { return GetTime("LastPhoneTransferTime", DateTime.MinValue); }
            set { SetTime("LastPhoneTransferTime", value); }
        }

        public bool IsPhoneTransfered(string sourcePSN, string destPSN)
        {
            return TransferedHistory().Contains(sourcePSN + ">" + destPSN);
        }

        public void SaveTransferedHistory(string sourcePSN, string destPSN)
        {
            List<string> history = TransferedHistory();
            history.Add(sourcePSN + ">" + destPSN);
            SetString("TransferedHistory", string.Join(";", history.ToArray()));
        }

        private List<string> TransferedHistory()
        {
            return new List<string>(GetString("TransferedHistory", string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
