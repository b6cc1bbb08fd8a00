namespace AndroidApps
{
    /// <summary>
    /// error:adb.exe can not be found
    /// </summary>
    internal class AdbNotFoundException : ZALRELIN.Device.Android.ADBException
    {
        /// <summary>
        /// Raised when adb.exe cannot be located.
        /// </summary>
        internal AdbNotFoundException()
            : base("error:adb.exe can not be found")
        { 
        }
    }
}
