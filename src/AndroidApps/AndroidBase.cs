/*
 * Exceptions for adb failures, each derived from ADBException and built with a fixed message.
 * CommandNotExecutableException appends the failed command to its message. Internal constructors
 * mean only this assembly can create them, ADBTimeOutException included, even though that type is
 * public.
 */
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace AndroidApps
{
    /// <summary>
    /// error:adb.exe wrote more than 100 lines
    /// </summary>
    internal class AdbOutputOverflowException : ZALRELIN.Device.Android.ADBException
    {
        internal AdbOutputOverflowException()
            : base("error:adb.exe wrote more than 100 lines")
        { 
        }
    }

    /// <summary>
    /// error:the command can not be executed:+Parameter
    /// </summary>
    internal class CommandNotExecutableException : ZALRELIN.Device.Android.ADBException
    {
        /// <summary>
        /// The message is the fixed prefix followed directly by the command text, with no
        /// separator, so a null command leaves only the prefix.
        /// </summary>
        internal CommandNotExecutableException(string command)
            : base("error:the command can not be executed:" + command)
        { 
        }
    }

    /// <summary>
    /// error:the device is offline
    /// </summary>
    internal class OfflineDeviceException : ZALRELIN.Device.Android.ADBException
    {
        internal OfflineDeviceException()
            : base("error:the device is offline")
        {
        }
    }

}

namespace ZALRELIN.Device.Android
{
    public class ADBTimeOutException : ADBException
    {
        internal ADBTimeOutException()
            : base("error:adb.exe time out") {
        }
    }
}
