/*
 * Event data raised after a record is committed. ItemState is the state the item had before the
 * commit, such as Deleted for an item that has just been removed from its list.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 记录提交后的事件参数。
    /// </summary>
    public class DataItemCommitedEventArgs : EventArgs
    {
        IDataItem dataItem;
        DataItemState state;
        /// <summary>
        /// 构造
        /// </summary>
        public DataItemCommitedEventArgs(IDataItem item, DataItemState state)
        {
            this.dataItem = item;
            this.state = state;
        }
        /// <summary>
        /// 记录对象
        /// </summary>
        public IDataItem DataItem
        {
            get { return dataItem; }
        }
        /// <summary>
        /// 记录状态
        /// </summary>
        public DataItemState ItemState
        {
            get { return state; }
        }
    }
}
