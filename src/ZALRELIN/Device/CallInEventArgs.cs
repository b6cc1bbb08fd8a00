/*
 * Carries the caller's number, a display name and the call time for an incoming-call event. All
 * three are set once in the constructor and exposed only through getters, so handlers cannot
 * change them.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 来电通知事件参数
    /// </summary>
    public class CallInEventArgs:EventArgs
    {
        /// <summary>
        /// Neither string is checked, so Caller or Name may be null or empty if the raiser passes
        /// that.
        /// </summary>
        string caller;
        string name;
        DateTime time;
        /// <summary>
        /// 来电通知事件参数
        /// </summary>
        public CallInEventArgs(string caller,string name,DateTime time)
        {
            this.caller = caller;
            this.name = name;
            this.time = time;
        }
        /// <summary>
        /// 来电者
        /// </summary>
        public string Caller
        {
            get
            {
                return caller;
            }
        }
        /// <summary>
        /// 来电者
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// 来电时间
        /// </summary>
        public DateTime CallTime
        {
            get
            {
                return time;
            }
        }
    }
}
