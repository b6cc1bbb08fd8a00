using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Values start at 1, so a zero or default value of this enum is none of the listed state
    /// changes.
    /// </summary>
    public enum DeviceNodeStateChange
    {
        /// <summary>
        /// 启用
        /// </summary>
        Enable = 1,
        /// <summary>
        /// 禁用
        /// </summary>
        Disable = 2,
        /// <summary>
        /// 重启动（Disable->Enable）
        /// </summary>
        Restart = 3,
        /// <summary>
        /// 启动
        /// </summary>
        Start = 4,
        /// <summary>
        /// 停止
        /// </summary>
        Stop = 5,
    }

    /// <summary>
    /// Unknown (-1) marks a node whose status has not been loaded, which is distinct from OK (0).
    /// </summary>
    public enum DeviceNodeStatus
    {
        /// <summary>
        /// 未载入
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// 正常
        /// </summary>
        OK = 0,
        /// <summary>
        /// needs reconfig
        /// </summary>
        NotConfured = 1,
        /// <summary>
        /// DN_NEEDS_RESTART
        /// </summary>
        NeedRestart = 14,
        /// <summary>
        /// DN_NEEDS_RESTART
        /// </summary>
        [Obsolete]
        NeedReboot = 14,
        /// <summary>
        /// (在当前配置中)禁用
        /// </summary>
        Disabled = 22, 

        /// <summary>
        /// Values are not in numeric order, so code must never rely on ordering or ranges of this
        /// enum.
        /// </summary>
        WillBeRemoved = 21,
        /// <summary>
        /// on its way out. Stopped but reserved.
        /// </summary>
        HeldForEject = 47,
        /// <summary>
        /// failed the installation of the service.
        /// </summary>
        FailedInstall = 28,
        /// <summary>
        /// The Plug and Play (PnP) device node was successfully added. It could be started.
        /// </summary>
        ReInstall = 18,
        /// <summary>
        /// 要访问此设备，需要下载 上一次删除的 驱 动程序 
        /// </summary>
        DriverFailedPriorUnload = 38,
        /// <summary>
        /// 当前不能加载此设备的驱动程序 
        /// </summary>
        DriverFailedLoad = 39,
        /// <summary>
        /// 设备没有连接
        /// </summary>
        DeviceNotThere = 24,
        /// <summary>
        /// 设备无法启动。，错误代码 10。
        /// </summary>
        FailedStart = 10,

        WaitingOnDependency = 51,

        UnsignedDriver = 52,
        AndroidADB = 100,
        AndroidAOADebug = 101,
        IPhoneModeSettingError = 102,
        AndroidADK2ModeError = 103,
    }

    /// <summary>
    /// Not marked Flags, yet the values are bit masks combined with |, so ReadWrite is 3 and Full
    /// is 15.
    /// </summary>
    public enum FileAttribute
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = (Read | Write),
        Delete = 4,
        Execute = 8,
        Full = (ReadWrite | Delete | Execute),
    }

    /// <summary>
    /// Bit flags that can be combined; for example CanRemove | CanRename is 3.
    /// </summary>
    [Flags]
    public enum FolderAttributes
    {
        None = 0,
        CanRemove = 1,
        CanRename = 2,
        CanModify = 4,
        NewAdded = 8,
    }

    [Flags]
    public enum FavoriteAttributes
    {
        None = 0,
        CanRemove = 1,
        CanRename = 2,
        CanModify = 4,

        NewAdded = 8,

        /// <summary>
        /// An item in the middle of deletion, flagged with 16 on top of any of the other bits.
        /// </summary>
        IsDeleteting = 16,
    }

    /// <summary>
    /// Undefine equals MPEG1 and FIRST, all 0, so an unset format cannot be told apart from MPEG1.
    /// </summary>
    public enum EPMPEGFormat
    {
        Undefine = MPEG1,
        FIRST = 0,

        MPEG1 = 0,
        VCD = 1,
        /// <summary>
        /// The _HIGH variants are the base value plus 100, so VCD_HIGH is 101 and SVCD_HIGH is 104.
        /// </summary>
        VCD_HIGH = 101,
        VCD_NSR = 2,
        MPEG2 = 3,
        SVCD = 4,
        SVCD_HIGH = 104,
        DVD_NAV = 8,

        ATSC480i = 10,
        ATSC480p = 11,
        ATSC720p = 12,
        ATSC1080i = 13,
        ATSC1080p = 14,

        /// <summary>
        /// LAST is 13, the same as ATSC1080i, so a loop from FIRST to LAST skips ATSC1080p (14) and
        /// steps through unnamed values.
        /// </summary>
        LAST = 13
    };

    public enum EPVideoResizeStyle
    {
        /// <summary>
        /// -1 means no resize style has been chosen; 0 is a real style, FullScreen.
        /// </summary>
        Undefine = -1,
        FullScreen = 0,
        KeepScale = 1,
        ResizeTo16_9 = 2,
        ResizeTo4_3 = 3,
        LetterBox = 4,
        PanScan = 5,
    };

    public enum EPVideoInterpolationStyle
    {
        None = 0,
        Odd = 1,
        Even = 2,
        OddInterpolate = 3,
        EvenInterpolate = 4,
        Auto = 5,
    };

    public enum EPTVNorm
    {
        Component = 0,
        PAL = 1,
        NTSC = 2,
        SECAM = 3,
        MAC = 4,
        UnSpecified = 5,
    };

    public enum FileStreamAccess
    {
        None = 0,
        Read = 1,
        ReadWrite = 2,
        Create = 3
    }
}
