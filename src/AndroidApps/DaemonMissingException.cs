namespace AndroidApps
{
    /// <summary>
    /// Daemon does not exist
    /// </summary>
    internal class DaemonMissingException : ZALRELIN.Device.Android.ADBException
    {
        /// <summary>
        /// Raised when no adb daemon is running to accept commands.
        /// </summary>
        internal DaemonMissingException()
            : base("Daemon does not exist")
        {
        }
    }
}
