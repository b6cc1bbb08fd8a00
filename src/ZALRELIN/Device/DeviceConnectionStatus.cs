namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备的连接状态
    /// </summary>
    public enum DeviceConnectionStatus:int
    {
        /// <summary>
        /// 未连接，设备未连接时一直处于连接请求的状态
        /// </summary>
        Offline = 0,
        /// <summary>
        /// 正在连接
        /// </summary>
        Connecting,
        /// <summary>
        /// 已经连接
        /// </summary>
        Online,
        /// <summary>
        /// 休眠
        /// </summary>
        Sleep,
        /// <summary>
        /// 某个认证方式（尚未想清楚需要什么功能，后续扩展）
        /// </summary>
        Auth,
        /// <summary>
        /// 需要输入密码
        /// </summary>
        Password
    }
}
