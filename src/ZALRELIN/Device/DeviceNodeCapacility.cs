namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备节点属性
    /// </summary>
    public enum DeviceNodeCapacility : int
    {
        /// <summary>
        /// 无效果
        /// </summary>
        None = 0,
        /// <summary>
        /// 可禁用
        /// </summary>
        Disableable = 0x2000,//DN_DISABLEABLE
        /// <summary>
        /// 可弹出
        /// </summary>
        Removable = 0x4000,//DN_REMOVABLE
        /// <summary>
        /// 将被停止
        /// </summary>
        WillBeRemoved = 0x40000,//DN_WILL_BE_REMOVED
    }
}
