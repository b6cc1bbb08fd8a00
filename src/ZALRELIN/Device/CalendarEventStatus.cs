namespace ZALRELIN.Device
{
    /// <summary>
    /// 日程事件状态
    /// </summary>
    public enum CalendarEventStatus
    {
        /// <summary>
        /// 待定
        /// </summary>
        Tentative,
        /// <summary>
        /// 确定
        /// </summary>
        Confirmed,
        ///<summary>
        ///取消
        ///</summary>
        Cancelled
    }
}
