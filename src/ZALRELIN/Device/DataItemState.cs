using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 记录的状态
    /// </summary>
    [Flags]
    public enum DataItemState : int
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 未加入集合
        /// </summary>
        Detached = 1,
        /// <summary>
        /// 未改变
        /// </summary>
        Unchanged = 2,
        /// <summary>
        /// 新增
        /// </summary>
        Added = 4,
        /// <summary>
        /// 已删除
        /// </summary>
        Deleted = 8,
        /// <summary>
        /// 已修改
        /// </summary>
        Modified = 16
    }
}
