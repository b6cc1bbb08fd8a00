using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 通讯能力
    /// </summary>
    [Flags]
    public enum CallCapacitabilities:int
    {
        /// <summary>
        /// 不可拨打电话
        /// </summary>
        None = 0,
        /// <summary>
        /// 可能打电话
        /// </summary>
        Call = 0x2,
        /// <summary>
        /// 可挂断电话
        /// </summary>
        Hangup = 0x4,
        /// <summary>
        /// 支持来电通知
        /// </summary>
        CallInNotify = 0x8,
        ClearCallLog = 0x10
    }
}
