using System;

namespace A
{
    /// <summary>
    /// 设备标志
    /// </summary>
    [Flags]
    public enum DeviceFlags : int
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 标志一
        /// </summary>
        Flag1 = 1,
        /// <summary>
        /// 标志二
        /// </summary>
        Flag2 = 2,
        /// <summary>
        /// 标志三
        /// </summary>
        Flag3 = 4,
        /// <summary>
        /// 标志四
        /// </summary>
        Flag4 = 8
    }

    /// <summary>
    /// 设备阶段
    /// </summary>
    public enum DeviceStage : int
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 阶段一
        /// </summary>
        Stage1 = 1,
        /// <summary>
        /// 阶段二
        /// </summary>
        Stage2 = 2,
        /// <summary>
        /// 阶段三
        /// </summary>
        Stage3 = 3,
        /// <summary>
        /// 阶段四
        /// </summary>
        Stage4 = 4
    }

    /// <summary>
    /// 设备级别
    /// </summary>
    public enum DeviceLevel : int
    {
        /// <summary>
        /// 级别零
        /// </summary>
        Level0 = 0,
        /// <summary>
        /// 级别一
        /// </summary>
        Level1 = 1,
        /// <summary>
        /// 级别二
        /// </summary>
        Level2 = 2
    }
}
