namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// error: device not found
    /// </summary>
    public class DeviceNotFoundException : ADBException
    {
        /// <summary>
        /// Message matches the adb wording checked by the install task.
        /// </summary>
        internal DeviceNotFoundException()
            : base("error: device not found")
        {
    	}
    }

    /// <summary>
    /// error: ADB server didn't ACK
    /// </summary>
    public class ADBServerNoAckException : ADBException
    {
        internal ADBServerNoAckException()
            : base("error: ADB server didn't ACK")
        {
    	}
    }


    /// <summary>
    /// error: device need auth
    /// </summary>
    public class DeviceNeedAuthException : ADBException
    {
        /// <summary>
        /// Raised when the phone has not yet authorised this host.
        /// </summary>
        internal DeviceNeedAuthException()
            : base("error: device need auth")
        {
    	}
    }


}
