/*
 * An IOException for device file-stream failures that also carries the device's numeric error
 * code; the message-only constructor leaves ErrorCode at 0.
 */
namespace ZALRELIN.Device.Android.Protocols
{
    using System.IO;
    using ZALRELIN.Device.Android;
    using System.Net.Sockets;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;
    using System.Runtime.InteropServices.ComTypes;

    public class AndroidFileStreamException : System.IO.IOException
    {
        private int errorCode;
        public AndroidFileStreamException(string message, int errorCode)
            : base(message)
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Used when no device response arrived, as after a Create timeout.
        /// </summary>
        public AndroidFileStreamException(string message)
            : base(message)
        { }

        public int ErrorCode
        {
            get
            {
                return this.errorCode;
            }
        }
    }
}
