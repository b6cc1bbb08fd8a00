using System;

namespace A
{
    /// <summary>
    /// 设备平台
    /// </summary>
    [Flags]
    public enum DevicePlatform : int
    {
        /// <summary>
        /// 全部
        /// </summary>
        All = 63,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Android
        /// </summary>
        Android = 1,
        /// <summary>
        /// iOS
        /// </summary>
        iOS = 2,
        /// <summary>
        /// Symbian
        /// </summary>
        Symbian = 4,
        /// <summary>
        /// Windows
        /// </summary>
        Windows = 8,
        /// <summary>
        /// BlackBerry
        /// </summary>
        BlackBerry = 16,
        /// <summary>
        /// MTK
        /// </summary>
        MTK = 32
    }
}
