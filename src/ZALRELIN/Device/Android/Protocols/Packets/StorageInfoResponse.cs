namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// 存储卡状态改变通知
    /// </summary>
    public class StorageInfoMsgBody:MsgBody
    {
        /// <summary>
        /// A struct, so media is never null even when the message has no media element.
        /// </summary>
        public Media media;
        public struct Media
        {
            public MediaMountState state;
        }
    }

    /// <summary>
    /// Sd卡的挂载状态
    /// </summary>
    public enum MediaMountState
    {
        /// <summary>
        /// The order fixes each state's numeric value.
        /// </summary>
        Removed,
        Unmounted,
        Mounted,
        Checking,
        Nofs,
        Shared
    }

    /// <summary>
    /// IQ Packet - 获取存储信息回复包
    /// </summary>
    public class StorageInfoResponse : IQResponse
    {
        /// <summary>
        /// The sdext fields describe a second card and are separate from the primary sd values.
        /// </summary>
        public StorageInfoNode storageinfo;

        public class StorageInfoNode
        {
            /// <summary>
            /// 保留
            /// </summary>
            public long memtotal;
            /// <summary>
            /// 保留
            /// </summary>
            public long memavailable;
            /// <summary>
            /// 插入的SD卡的总大小
            /// </summary>
            public long sdtotal;
            /// <summary>
            /// SD卡的可用容量
            /// </summary>
            public long sdavailable;
            /// <summary>
            /// SD卡的状态:telephony.Intent.MEDIA_MOUNTED 已经挂载\telephony.Intent.MEDIA_REMOVED 已经移除
            /// </summary>
            public StorageType state;
            public string path;
            /// <summary>
            /// 第二张SD卡的总容量
            /// </summary>
            public long sdexttotal;
            /// <summary>
            /// 第二张SD卡的可用容量
            /// </summary>
            public long sdextavail;
            /// <summary>
            /// 第二张SD卡的路径，一般为："/mnt/sdcard-ext"
            /// </summary>
            public string sdextpath;
        }
    }
}
