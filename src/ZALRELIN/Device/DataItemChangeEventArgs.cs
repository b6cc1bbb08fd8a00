/*
 * Event data for the before and after notifications around a record change, naming the item and
 * the action. For one change, both events carry the same item and action, each in its own freshly
 * built instance.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 记录改变前、改变后的事件参数。
    /// </summary>
    public class DataItemChangeEventArgs : EventArgs
    {
        DataItemAction action;
        IDataItem dataItem;
        /// <summary>
        /// 构造
        /// </summary>
        public DataItemChangeEventArgs(IDataItem row,DataItemAction action)
        {
            this.dataItem = row;
            this.action = action;
        }
        /// <summary>
        /// 激发事件的动作
        /// </summary>
        public DataItemAction Action
        {
            get {return action;}
        }
        /// <summary>
        /// 记录对象
        /// </summary>
        public IDataItem DataItem
        {
            get { return dataItem; }
        }
    }
}
