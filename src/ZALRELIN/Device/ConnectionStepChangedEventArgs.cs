/*
 * Immutable event data carrying the single ConnectionStep reached when a connection advances, set
 * in the constructor and read through Step.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 链接步骤发生变动的事件参数的详情。
    /// </summary>
    public class ConnectionStepChangedEventArgs:EventArgs
    {
        ConnectionStep step;
        /// <summary>
        /// 构造
        /// </summary>
        public ConnectionStepChangedEventArgs(ConnectionStep step)
        {
            this.step = step;
        }
        /// <summary>
        /// 步骤
        /// </summary>
        public ConnectionStep Step
        {
            get { return step; }
        }
    }
}
