namespace ZALRELIN.Device
{
    /// <summary>
    /// 附件类型
    /// </summary>
    public enum AttachmentType:int
    {
        /// <summary>
        /// 外链文本
        /// </summary>
        Text=0,
        /// <summary>
        /// 内嵌-资源GUID
        /// </summary>
        GUID=1,
        /// <summary>
        /// 内嵌-二进制数据段
        /// </summary>
        Pieces=2
    }
}
