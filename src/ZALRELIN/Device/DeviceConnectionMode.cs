namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备连接模式
    /// </summary>
    public enum DeviceConnectionMode:int
    {
        /// <summary>
        /// USB
        /// </summary>
        USB =0,
        /// <summary>
        /// WiFi
        /// </summary>
        WiFi =1,
        /// <summary>
        /// BlueTooth
        /// </summary>
        BlueTooth=2,
        /// <summary>
        /// 红外
        /// </summary>
        Infrared=3,
        /// <summary>
        /// 串口
        /// </summary>
        SerialPort=4,
        /// <summary>
        /// No connection
        /// </summary>
        None=-1,
        /// <summary>
        /// Through the phone's root user data
        /// </summary>
        RootUserData=5,
        AOA=6
    }
}
