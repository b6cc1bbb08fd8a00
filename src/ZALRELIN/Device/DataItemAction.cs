using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 记录的动作
    /// </summary>
    [Flags]
    public enum DataItemAction : int
    {
        /// <summary>
        /// 无动作
        /// </summary>
        Nothing = 0,
        /// <summary>
        /// 删除
        /// </summary>
        Delete = 1,
        /// <summary>
        /// 修改
        /// </summary>
        Change = 2,
        /// <summary>
        /// 回滚
        /// </summary>
        Rollback = 4,
        /// <summary>
        /// 提交
        /// </summary>
        Commit = 8,
        /// <summary>
        /// 新增
        /// </summary>
        Add = 16
    }
}
