namespace ZALRELIN.Device
{
    /// <summary>
    /// 日程事件重复类型
    /// </summary>
    public enum CalendarEventRepeatType
    {
        /// <summary>
        /// 无重复，时间事件是一个时间段。
        /// </summary>
        None = 0,
        /// <summary>
        /// 每天，时间事件是某一天的一个时间段。
        /// </summary>
        EveryDay,
        /// <summary>
        /// 每个工作日，时间事件是某一天的一个时间段。
        /// </summary>
        EveryWorkingDay,
        /// <summary>
        /// 每个星期几，时间事件是某一天（星号）的一个时间段。
        /// </summary>
        EveryWeek,

        /// <summary>
        /// 每隔两周，时间事件是某一天（星号）的一个时间段。
        /// </summary>
        Every2Weeks,
        /// <summary>
        /// 每月第几个工作日，时间事件是某一天（第几月的第几日）的一个时间段。
        /// </summary>
        EveryMonthWeeks,
        /// <summary>
        /// 每月第几日，时间事件是某一天（第几月的第几日）的一个时间段。
        /// </summary>
        EveryMonth,
        /// <summary>
        /// 每年第几个星期的星期几，时间事件是某一天（第几月的第几日）的一个时间段。
        /// </summary>
        EveryYear
    }
}
