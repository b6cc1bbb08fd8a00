namespace A
{
    /// <summary>
    /// 电池状态
    /// </summary>
    public enum BatteryState :int
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 正在充电
        /// </summary>
        Charging,

        /// <summary>
        /// 未充电
        /// </summary>
        DisCharging,

        /// <summary>
        /// 未连接到充电源
        /// </summary>
        NotCharging,

        /// <summary>
        /// 充满电
        /// </summary>
        Full
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// 电量状态通知
    /// </summary> 
    public enum BatteryNotifyType
    {
        /// <summary>
        /// 低
        /// </summary>
        low = 0,

        /// <summary>
        /// 正常
        /// </summary>
        normal,

        /// <summary>
        /// 够用
        /// </summary>
        ok
    }
}
