namespace ZALRELIN.Device
{
    /// <summary>
    /// ADB连接状态
    /// </summary>
    public enum AndroidADBStatus
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 开启
        /// </summary>
        Enabled,
        /// <summary>
        /// 关闭
        /// </summary>
        Disabled
    }
}
