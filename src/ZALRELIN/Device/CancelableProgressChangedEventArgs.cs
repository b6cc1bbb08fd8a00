/*
 * Reports the progress of a cancellable task as a position out of a total, together with a
 * cancellation handle and caller state. Everything is fixed at construction except
 * CancelOverlapped. A handler can set that flag, and whoever raised the event can read it back
 * from the same instance after the event returns.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 一个可以取消的进度事件参数
    /// </summary>
    public sealed class CancelableProgressChangedEventArgs : EventArgs
    {
        CancellationHandle cancelHandle;
        bool cancelOverlapped;
        /// <summary>
        /// Position and total are stored unchecked, so position may exceed total or total may be
        /// zero; a handler computing a percentage must guard against division by zero.
        /// </summary>
        int position;
        int total;
        object userState;
        /// <summary>
        /// 构造
        /// </summary>
        public CancelableProgressChangedEventArgs(CancellationHandle cancelHandle,int position,int total,object userState)
        {
            this.cancelHandle = cancelHandle;
            this.position = position;
            this.total = total;
            this.userState = userState;
            // The four-argument constructor starts with CancelOverlapped set to true; use the
            // five-argument one to start it as false.
            this.cancelOverlapped = true;
        }
        /// <summary>
        /// 构造
        /// </summary>
        public CancelableProgressChangedEventArgs(CancellationHandle cancelHandle, int position, int total, object userState,bool cancelling)
        {
            this.cancelHandle = cancelHandle;
            this.position = position;
            this.total = total;
            this.userState = userState;
            this.cancelOverlapped = cancelling;
        }
        /// <summary>
        /// 取消句柄
        /// </summary>
        public CancellationHandle CancelHandle
        {
            get { return cancelHandle; }
        }
        /// <summary>
        /// 已完成的定位
        /// </summary>
        public int Position
        {
            get { return position; }
        }
        /// <summary>
        /// 任务总大小
        /// </summary>
        public int Total
        {
            get { return total; }
        }
        /// <summary>
        /// 用户状态
        /// </summary>
        public object UserState
        {
            get { return userState; }
        }
        /// <summary>
        /// 取消
        /// </summary>
        public bool CancelOverlapped
        {
            get
            {
                return cancelOverlapped;
            }
            set
            {
                cancelOverlapped = value;
            }
        }
}
}
