/*
 * Tracks one record's edit state through three references of type T: original, current and a
 * pending edit copy. The state is never stored; ItemState derives it from whether those references
 * are null or the same object. Edits go BeginEdit, then changes made through Record, then EndEdit,
 * and AcceptChanges or RejectChanges settles them. Edit, commit, rollback and delete steps taken
 * while attached are reported through the owning IDataItemList as a Changing event before and a
 * Changed event after. Items remove themselves from that list when they are left with no data.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 数据行基类。一行记录的编辑定义在此。
    /// </summary>
    public abstract class DataItem<T> : IDataItem where T:class,ICloneable,new()
    {
        IDataItemList list;
        //原始数据。对于记录，为数据库里的值；对于删除记录，为被删除之前数据库里的值；对于新增记录，没有原始值。
        T originalData;
        //当前数据。对于除已删除记录外的任何记录，为记录当前的值；对于已删除记录没有当前值。
        T currentData;
        //拷贝数据。当修改数据激发改变事件之后、当前数据改变之前，拷贝数据保存即将修改的数据，
        //以使事件处理程序能清楚知道原始数据和改变之前的数据，在事件处理程序中能进行取消编辑操作（会恢复到原始数据）；
        //当接受本次修改之后会将拷贝数据赋值给原始数据。
        T copyData;
        /// <summary>
        /// 构造一个新记录，添加，修改状态。
        /// </summary>
        public DataItem()
        {
            // A new item has current data but no original, so once attached it reads as Added;
            // before Attach it reads as Detached.
            currentData =  new T();
        }

        /// <summary>
        /// 当前值的属性。由子类定义，T 对象的值。
        /// </summary>
        public T Record
        {
            get
            {
                // Order matters here. A pending edit copy wins, so edits in progress are visible;
                // then comes the current data; then the original, which is all a deleted item
                // still has.
                if (copyData != null)
                    return copyData;
                if (currentData != null)
                    return currentData;
                if (originalData != null)
                    return originalData;
                return null;
            }
            //修改数据
            protected set
            {
                currentData = value;
            }
        }
        /// <summary>
        /// 原始数据。
        /// </summary>
        public T OriginalRecord
        {
            get
            {
                if (originalData == null)
                    throw new Exception("NoOriginalData");
                return originalData;
            }
        }

        /// <summary>
        /// 当前数据。
        /// </summary>
        public T CurrentRecord
        {
            get
            {
                if (currentData == null)
                    throw new Exception("NoCurrentData");
                return currentData;
            }
        }

        #region IDataItem 成员

        /// <summary>
        /// 记录的状态。
        /// </summary>
        public DataItemState ItemState
        {
            get
            {
                if(list == null)
                    return DataItemState.Detached;
                // States come from reference identity, not from comparing values, so an edit that
                // restores every field still reads as Modified. Example: an Unchanged item has
                // original and current as one object. After Delete, current is null, so it reads
                // Deleted. After AcceptChanges both are null, so it reads Detached.
                if (object.ReferenceEquals(originalData, currentData))
                {
                    if (originalData == null)
                        return DataItemState.Detached;
                    else
                    return DataItemState.Unchanged;
                }
                if (originalData == null)
                    return DataItemState.Added;
                if (currentData == null)
                    return DataItemState.Deleted;
                return DataItemState.Modified;
            }
        }
        /// <summary>
        /// 数据存在吗？
        /// </summary>
        public bool ItemExists
        {
            get
            {
                return ItemState == DataItemState.Added ||
                    ItemState == DataItemState.Modified ||
                    ItemState == DataItemState.Unchanged;
            }
        }

        /// <summary>
        /// 返回状态是否经过任何改变？
        /// </summary>
        public bool HasChange
        {
            get
            {
                return !object.ReferenceEquals(originalData, currentData);
            }
        }

        /// <summary>
        /// 加入到一个记录集合里
        /// </summary>
        public void Attach(IDataItemList list)
        {
            this.list = list;
        }
        /// <summary>
        /// 从记录集合里删除
        /// </summary>
        public void Detach()
        {
            // currentData is kept, so an item detached and later attached again comes back as
            // Added.
            copyData = null;
            originalData = null;
            list = null;
        }

        /// <summary>
        /// 开始编辑记录。
        /// </summary>
        public void BeginEdit()
        {
            // A second BeginEdit keeps the first copy. On a deleted item currentData is null, so
            // no copy is made and Record falls back to the original.
            if (copyData == null)
                copyData = Clone(currentData);
        }

        /// <summary>
        /// 结束编辑记录。
        /// </summary>
        public void EndEdit()
        {
            // Does nothing when detached, deleted or not editing. Changing fires while the old
            // current data is still in place. Swapping in the copy then makes an Unchanged item
            // read Modified, because current and original stop being the same object.
            if (list != null && currentData != null && copyData != null)
            {
                list.RaiseItemChanging(this, DataItemAction.Change);
                currentData = copyData;
                copyData = null;
                list.RaiseItemChanged(this, DataItemAction.Change);
            }
        }

        /// <summary>
        /// 取消编辑记录。
        /// </summary>
        public void CancelEdit()
        {
            copyData = null;
        }

        /// <summary>
        /// 保存对记录做的编辑。
        /// </summary>
        public void AcceptChanges()
        {
            EndEdit();
            if (list != null)
            {
                if (currentData != originalData)
                {
                    // Captured before originalData moves, because afterwards the state reads
                    // Unchanged or Detached; ItemCommited handlers get this earlier state.
                    // Example: a Modified item commits with Modified and ends Unchanged, and an
                    // Added item ends Unchanged.
                    DataItemState stateBefore = ItemState;
                    list.RaiseItemChanging(this, DataItemAction.Commit);
                    if (stateBefore == DataItemState.Deleted)
                        copyData =  currentData == null ? originalData : currentData;
                    originalData = currentData;
                    list.RaiseItemChanged(this, DataItemAction.Commit);
                    list.RaiseItemCommited(this, stateBefore);
                    if (stateBefore == DataItemState.Deleted)
                    {
                        currentData = null;
                        list.ListRemove(this);
                    }
                }
            }
        }
        /// <summary>
        /// 克隆对象
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private T Clone(T target)
        {
            if (target != null)
                return (T)target.Clone();
            return null;
        }

        /// <summary>
        /// 取消本次修改。
        /// </summary>
        public void RejectChanges()
        {
            CancelEdit();
            if (list != null)
            {
                if (currentData != originalData)
                {
                    list.RaiseItemChanging(this, DataItemAction.Rollback);
                    // Modified and Deleted items get the original back and read Unchanged. An
                    // Added item has no original, so after the Changed event it is emptied and
                    // taken out of the list.
                    if (originalData != null)
                        currentData = originalData;
                    list.RaiseItemChanged(this, DataItemAction.Rollback);
                    if (originalData == null)
                    {
                        currentData = null;
                        list.ListRemove(this);
                    }
                }
            }
        }

        /// <summary>
        /// 将记录标记为删除。
        /// </summary>
        public void Delete()
        {
            if (list != null)
            {
                if (currentData != null)
                {
                    list.RaiseItemChanging(this, DataItemAction.Delete);
                    // The original values are kept, so RejectChanges can restore them.
                    bool wasAdded = originalData == null;
                    currentData = null;
                    list.RaiseItemChanged(this, DataItemAction.Delete);
                    // An added item has no original to keep, so deleting it removes it from the list.
                    if (wasAdded)
                        list.ListRemove(this);
                }
            }
        }

        /// <summary>
        /// 设置为新增记录
        /// </summary>
        public void SetAdded()
        {
            // Only Unchanged is accepted, which also guarantees that list is set. Dropping the
            // original makes the same current data read as Added.
            if (ItemState != DataItemState.Unchanged)
                throw new Exception("SetAddedAndModifiedCalledOnnonUnchanged");
            list.RaiseItemChanging(this, DataItemAction.Change);
            originalData = null;
            list.RaiseItemChanged(this, DataItemAction.Change);
        }
        /// <summary>
        /// 设置为修改了的记录
        /// </summary>
        public void SetModified()
        {
            // An Added item stays Added and nothing happens. An Unchanged item gets its current
            // data replaced by a clone of the original, so the references differ and it reads
            // Modified even though the values are equal. Any other state throws.
            if (ItemState != DataItemState.Added)
            {
                if (ItemState != DataItemState.Unchanged)
                    throw new Exception("SetAddedAndModifiedCalledOnnonUnchanged");
                list.RaiseItemChanging(this, DataItemAction.Change);
                currentData = Clone(originalData);
                list.RaiseItemChanged(this, DataItemAction.Change);
            }
        }

        #endregion
    }
}
