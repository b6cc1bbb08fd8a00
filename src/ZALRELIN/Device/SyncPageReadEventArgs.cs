/*
 * Event data for one page of a paged read: a zero-based page index, the page count, the page size,
 * the overall row total and the items of that page. Values are stored without checks. IsFirstPage
 * and IsLastPage are derived only from the index and the count.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 同步页读取事件参数
    /// </summary>
    public class SyncPageReadEventArgs : EventArgs
    {
        int pageIndex;
        int pageCount;
        int pageSize;
        int total;
        /// <summary>
        /// Holds only the items passed for this page; no check ties its size to pageSize or total.
        /// </summary>
        ICollection items;
        /// <summary>
        /// 同步页读取事件参数
        /// </summary>
        public SyncPageReadEventArgs(int pageIndex,int pageCount,int pageSize,int total,ICollection items)
        {
            this.pageIndex = pageIndex;
            this.pageCount = pageCount;
            this.pageSize = pageSize;
            this.total = total;
            this.items = items;
        }
        #region Public Properties
        /// <summary>
        /// 读取的总页数
        /// </summary>
        public int PageCount
        {
            get
            {
                return pageCount;
            }
        }
        /// <summary>
        /// 当前读取的页
        /// </summary>
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
        }
        /// <summary>
        /// 页的大小
        /// </summary>
        public int PageSize
        {
            get
            {
                return pageSize;
            }
        }
        /// <summary>
        /// 读取的总行数
        /// </summary>
        public int Total
        {
            get
            {
                return total;
            }
        }
        /// <summary>
        /// 当前是否为首页
        /// </summary>
        public bool IsFirstPage
        {
            get
            {
                return pageIndex == 0;
            }
        }
        /// <summary>
        /// 当前是否为末页
        /// </summary>
        public bool IsLastPage
        {
            get
            {
                // A count of zero reads as the last page, so an empty result at index 0 is both
                // first and last. Otherwise the last index is pageCount - 1: with 3 pages, index 2
                // or above is last, and an out-of-range index such as 5 also reads as last.
                return pageCount == 0 || pageIndex >= pageCount - 1;
            }
        }
        /// <summary>
        /// 当前读取的列表
        /// </summary>
        public ICollection Items
        {
            get
            {
                return items;
            }
        }
        #endregion
    }
}
