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
}
