namespace ZALRELIN.Device
{
    /// <summary>
    /// 日程事件透明度
    /// </summary>
    public enum CalendarEventTransparency:int
    {
        /// <summary>
        /// 忙碌
        /// </summary>
        Busy = 0,
        /// <summary>
        /// 闲暇
        /// </summary>
        Free
    }
}
