/*
 * Root adb exception; only this assembly can create a plain one, while AdbDeviceOfflineException
 * has a public constructor.
 */
using System;
namespace ZALRELIN.Device.Android
{
    public class ADBException : Exception
    {
        internal ADBException(string message) : base(message) { 
        }
    }

    /// <summary>
    /// adb device offline
    /// </summary>
    public class AdbDeviceOfflineException : ADBException
    {
        public AdbDeviceOfflineException()
            : base("adb device offline")
        {
        }
    }

}
