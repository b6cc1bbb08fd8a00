namespace ZALRELIN.Device
{
    /// <summary>
    /// 连接的步骤
    /// </summary>
    public enum ConnectionStep:int
    {
        /// <summary>
        /// 无动作
        /// </summary>
        None = 0,
        /// <summary>
        /// 停止守护进程
        /// </summary>
        StopDaemon,
        /// <summary>
        /// 启动守护进程
        /// </summary>
        StartDaemon,
        /// <summary>
        /// 启动连接
        /// </summary>
        StartSession,
        /// <summary>
        /// 更新连接
        /// </summary>
        UpdateDaemon,
        /// <summary>
        /// 需要要修改安装权限
        /// </summary>
        NeedAllowUnknownSource,
        /// <summary>
        /// 等待更新连接完毕
        /// </summary>
        ConfirmUpdateDaemon,
        /// <summary>
        /// 加载
        /// </summary>
        Loading,
        /// <summary>
        /// 完成
        /// </summary>
        Finished,
        GetDaemonDevice
    }
}
