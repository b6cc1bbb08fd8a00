/*
 * Event data for one SMS notification, combining the conversation thread and SMS record objects
 * with the number, contact name, text and direction. All six values are set only through the
 * constructor and exposed through getters, so a handler reads exactly what the raiser passed in.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 短信通知信息
    /// </summary>
    public class SmsNotificationEventArgs : EventArgs
    {
        private ISmsThread thread;
        private ISmsItem smsItem;
        /// <summary>
        /// The strings are stored as passed, without null checks or comparison against smsItem, so
        /// they may differ from what that record holds.
        /// </summary>
        private string number;
        private string name;
        private string message;
        private SmsDirection dir;
        /// <summary>
        /// 收到短信
        /// </summary>
        public SmsNotificationEventArgs(ISmsThread thread,ISmsItem smsItem, string number, string name, string message, SmsDirection dir)
        {
            this.thread = thread;
            this.smsItem = smsItem;
            this.number = number;
            this.name = name;
            this.message = message;
            this.dir = dir;
        }

        /// <summary>
        /// 短信会话
        /// </summary>
        public ISmsThread Thread
        {
            get
            {
                return thread;
            }
        }
        /// <summary>
        /// 短信记录
        /// </summary>
        public ISmsItem SmsItem
        {
            get
            {
                return smsItem;
            }
        }
        /// <summary>
        /// 号码
        /// </summary>
        public string Number
        {
            get
            {
                return number;
            }
        }
        /// <summary>
        /// 联系人姓名
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// 短信内容
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
        }
        /// <summary>
        /// 短信的方向
        /// </summary>
        public SmsDirection Direction
        {
            get
            {
                return dir;
            }
        }
    }
}
