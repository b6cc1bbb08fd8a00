using System;

namespace ZALRELIN.Device
{
    using System;

    /// <summary>
    /// 应用安装位置
    /// </summary>
    public enum AppInstallMedia :int
    {     
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// 自动管理
        /// </summary>
        Auto = 0,
        /// <summary>
        /// 手机内存
        /// </summary>
        Memory =1 ,
        /// <summary>
        /// SD卡
        /// </summary>
        SD = 2
    }

    /// <summary>
    /// 应用属性
    /// </summary>
    public enum AppAttributes:int
    {
        /// <summary>
        /// 默认
        /// </summary>
        None = 0, 

        /// <summary>
        /// 系统预安装程序
        /// </summary>
        IsSystem = 2,
        
        /// <summary>
        /// 守护进程
        /// </summary>
        IsDaemon = 4,

        /// <summary>
        /// 是否运行中
        /// </summary>
        IsRunning = 8,

        /// <summary>
        /// 无法移动
        /// </summary>
        CanntMove = 0x10
    }
}
