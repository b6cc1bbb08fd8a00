using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备能力
    /// </summary>
    public enum DeviceCapacitabilities : int
    {
        /// <summary>
        /// 不支持
        /// </summary>
        None = 0,
        /// <summary>
        /// 进程管理
        /// </summary>
        ProcessManager = 0x1,
        /// <summary>
        /// 守护进程
        /// </summary>
        Daemon = 0x2,
        /// <summary>
        /// 文件管理
        /// </summary>
        FileManagable = 0x4,
        /// <summary>
        /// 应用管理
        /// </summary>
        AppManagable = 0x8,
        /// <summary>
        /// 通讯录
        /// </summary>
        Contact = 0x10,
        /// <summary>
        /// 短信
        /// </summary>
        Sms = 0x20,
        /// <summary>
        /// 通话记录
        /// </summary>
        CallLog = 0x40,
        /// <summary>
        /// 日历
        /// </summary>
        Calender = 0x80,
        /// <summary>
        /// 闹钟
        /// </summary>
        Alarm = 0x100,
        /// <summary>
        /// 浏览器书签
        /// </summary>
        BrowserMark = 0x200,
        /// <summary>
        /// 记事本
        /// </summary>
        Notes = 0x400,
        /// <summary>
        /// 邮件
        /// </summary>
        Email = 0x800,
        /// <summary>
        /// 图片
        /// </summary>
        Photo = 0x1000,
        /// <summary>
        /// 音乐
        /// </summary>
        Music = 0x2000,
        /// <summary>
        /// 视频
        /// </summary>
        Video = 0x4000,
        /// <summary>
        /// 铃声
        /// </summary>
        RingTone = 0x8000,
        /// <summary>
        /// 录音
        /// </summary>
        Recording = 0x10000,
        /// <summary>
        /// 截屏
        /// </summary>
        Snapshot = 0x20000,
        /// <summary>
        /// 媒体文件
        /// </summary>
        Media = 0x40000,
        /// <summary>
        /// 存储器
        /// </summary>
        Memory = 0x80000,
        /// <summary>
        /// 储存卡
        /// </summary>
        Card = 0x100000,
        /// <summary>
        /// 扩展储存卡
        /// </summary>
        ExternalCard = 0x200000,
        /// <summary>
        /// 文件重命名
        /// </summary>
        Rename = 0x400000
    }
}
