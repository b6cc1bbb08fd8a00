namespace ZALRELIN.Device
{
    /// <summary>
    /// 日程事件可见性
    /// </summary>
    public enum CalendarEventVisibility
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// 保密的
        /// </summary>
        Confidential,
        /// <summary>
        /// 隐私
        /// </summary>
        Private,
        /// <summary>
        /// 公开
        /// </summary>
        Public
    }
}
