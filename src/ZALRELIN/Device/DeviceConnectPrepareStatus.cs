using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 连接准备就绪情况
    /// </summary>
    [Flags]
    public enum DeviceConnectPrepareStatus:int
    {
        /// <summary>
        /// 无
        /// </summary>
        None=0,
        /// <summary>
        /// 驱动程序已安装
        /// </summary>
        DriverOk=1,
        /// <summary>
        /// 接口已启用
        /// </summary>
        DeviceInterfaceOk=2,
        /// <summary>
        /// 服务已启动
        /// </summary>
        ServiceOk = 4,
        /// <summary>
        /// 客户端软件已安装
        /// </summary>
        SoftwareOk = 8,
        /// <summary>
        /// AllOk is 1|2|4|8 = 15. Test (status &amp; AllOk) == AllOk to require every check, since
        /// a single flag is nonzero on its own.
        /// </summary>
        AllOk = 15,
        /// <summary>
        /// The phone's MTP mode is off
        /// </summary>
        MTP_DISABLED = 16,

    }
}
