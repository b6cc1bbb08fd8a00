namespace ZALRELIN.Device
{
    /// <summary>
    /// 安装状态
    /// </summary>
    public enum DeviceDriverInstallState:int
    {
        /// <summary>
        /// 状态未知
        /// </summary>
        None = 0,
        /// <summary>
        /// 安装完毕
        /// </summary>
        Installed,
        /// <summary>
        /// 正在安装
        /// </summary>
        Installing,
        /// <summary>
        /// 需要重新安装
        /// </summary>
        NeedsReinstall,
        /// <summary>
        /// 安装失败
        /// </summary>
        FailedInstall,
        /// <summary>
        /// 完成安装
        /// </summary>
        FinishInstall
    }
}
