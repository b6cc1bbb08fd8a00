namespace AndroidApps
{
    /// <summary>
    /// global constant
    /// </summary>
    internal static class DaemonConfig
    {
        /// <summary>
        /// Ipv4Address
        /// </summary>
        public const string HostAddress = "127.0.0.1";
        /// <summary>
        /// Tcp Port
        /// </summary>
        public const int DaemonPort = 7767;
        /// <summary>
        /// tcp connect back log
        /// </summary>
        public const int MaxRetries = 3;
        /// <summary>
        /// background service package
        /// </summary>
        public static string DaemonPackage = "com.mobilego.daemon";
        /// <summary>
        /// 透传 service
        /// </summary>
        public static string AppPackage = "com.syromex.mobilego";       //plugin package
        /// <summary>
        /// Built once when the class initialises, so a later change to AppPackage does not change
        /// DaemonComponent.
        /// </summary>
        public static string DaemonComponent = AppPackage + "/.AndroidDaemon";   //plugin class name
    }
}
