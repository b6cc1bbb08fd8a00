/*
 * Keeps records of type T while exposing them as the interface type TI, and serves as the
 * IDataItemList that its records report to. Add, Insert, Remove and Clear go through record state:
 * added items are marked Added and raise Add events, while removing a saved item only marks it
 * Deleted until AcceptChanges drops it. The List-prefixed methods change the underlying list
 * directly, without events, for loading. The version counter grows once per committed record and
 * on ListClear.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 数据记录集合
    /// </summary>
    /// <typeparam name="T">列对象类型</typeparam>
    /// <typeparam name="TI">接口类型</typeparam>
    public class DataItemList<T,TI>: IList<TI>,ICollection,IDataItemList where T:IDataItem,TI
    {
        /// <summary>
        /// Holds T while the public API uses TI. Casts in both directions rely on T implementing
        /// TI, and a TI that is not a T throws InvalidCastException.
        /// </summary>
        List<T> list;
        int version;
        /// <summary>
        /// 构造
        /// </summary>
        public DataItemList()
        {
            this.list = new List<T>();
        }

        /// <summary>
        /// 是否已更改
        /// </summary>
        public bool Modified
        {
            get
            {
                // This is a flag test, so one item in any of these states makes the whole list
                // count as modified. An empty list, or one with only Unchanged items, gives false.
                DataItemState states =
                    DataItemState.Added |
                    DataItemState.Modified |
                    DataItemState.Deleted;
                foreach (T t in list)
                {
                    if ((t.ItemState & states) != 0)
                        return true;
                }
                return false;
            }
        }

        #region IList<T> Members

        /// <summary>
        /// 返回指定索引的记录。
        /// </summary>
        public TI this[int index]
        {
            get
            {
                return (TI)(object)list[index];
            }
            set
            {
                // Replaces the slot directly: there is no Attach and no event, and the old item
                // keeps its reference to this list.
                list[index] = (T)(object)value;
            }
        }

        #endregion
        #region ICollection<T> Members

        /// <summary>
        /// 获取当前记录的总数。
        /// </summary>
        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// 获取一个集合是否为只读。
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return ((IList)list).IsReadOnly;
            }
        }

        /// <summary>
        /// 是否同步
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return ((ICollection)list).IsSynchronized;
            }
        }

        /// <summary>
        /// 同步对象
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return ((ICollection)list).SyncRoot;
            }
        }

        /// <summary>
        /// 同步版本号，用于查询。
        /// </summary>
        public int SyncVersion
        {
            get { return version; }
        }

        #endregion
        /// <summary>
        /// 和记录相关的事件。
        /// </summary>
        public event DataItemChangeEventHandler ItemChanging;
        /// <summary>
        /// 和记录相关的事件。
        /// </summary>
        public event DataItemChangeEventHandler ItemChanged;
        /// <summary>
        /// 和记录相关的事件。
        /// </summary>
        public event DataItemCommitedEventHandler ItemCommited;

        /// <summary>
        /// 列排序
        /// </summary>
        public void ListSort(IComparer<T> comparer)
        {
            list.Sort(comparer);
        }
        /// <summary>
        /// 接受本次修改。
        /// </summary>
        public void AcceptChanges()
        {
            // Iterates a snapshot because committing a Deleted item removes it from list, which
            // would break a live enumeration. Example: one Modified and one Deleted item end as a
            // single Unchanged item, and the version rises by two.
            T[] items = list.ToArray();
            foreach (T i in items)
                i.AcceptChanges();
        }

        /// <summary>
        /// 拒绝本次修改。
        /// </summary>
        public void RejectChanges()
        {
            // Snapshot again, because rejecting an Added item removes it from the list mid-loop.
            T[] items = list.ToArray();
            foreach (T i in items)
                i.RejectChanges();
        }
        /// <summary>
        /// 返回和主记录相关的变更记录。
        /// </summary>
        /// <param name="mainItemState">主记录的变更状态。</param>
        public T[] GetSubChanges(DataItemState mainItemState)
        {
            // When the parent record is Added, every child counts as part of the change, so all
            // items are returned regardless of state. A Modified parent gets only the changed
            // children, and any other parent state gets an empty array.
            if (mainItemState == DataItemState.Added)
            {
                return list.ToArray();
            }
            else if (mainItemState == DataItemState.Modified)
            {
                return
                    GetChanges(DataItemState.Added | DataItemState.Deleted | DataItemState.Modified);
            }
            return new T[0];
        }
        /// <summary>
        /// 获取所有变更记录。
        /// </summary>
        public T[] GetChanges()
        {
            return
                GetChanges(DataItemState.Added | DataItemState.Deleted | DataItemState.Modified);
        }
        /// <summary>
        /// 返回变更了的记录列表。
        /// </summary>
        public T[] GetChanges(DataItemState states)
        {
            // This local list shadows the field; this.list is the source being filtered. States
            // are combined flags, so passing Added | Deleted selects items in either state.
            List<T> list = new List<T>(this.Count);
            foreach (T t in this.list)
            {
                if ((t.ItemState & states) != 0)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        #region ICustomListImpement
        /// <summary>
        /// Records call this back when they commit a delete, roll back an add or delete an Added
        /// item. The item's own list reference is left as it is, and an item not in the list is
        /// ignored.
        /// </summary>
        void IDataItemList.ListRemove(IDataItem item)
        {
            bool r = list.Remove((T)item);
        }
        /// <summary>
        /// 加入一行，用于数据库查询过程中的赋值，不应用于其它用途。
        /// </summary>
        public void ListAdd(T item)
        {
            // Attaches without raising events or bumping the version, so loading many rows fires
            // no change events.
            item.Attach(this);
            list.Add(item);
        }
        /// <summary>
        /// 删除一行，用于数据库查询过程中的赋值，不应用于其它用途。
        /// </summary>
        public void ListRemove(T item)
        {
            list.Remove(item);
        }
        /// <summary>
        /// 删除一行，用于数据库查询过程中的赋值，不应用于其它用途。
        /// </summary>
        public void ListRemoveAt(int index)
        {
            list.RemoveAt(index);
        }
        /// <summary>
        /// 清空列表
        /// </summary>
        public void ListClear()
        {
            // Bumps the version before clearing, so a clear shows up through SyncVersion even
            // though no item events fire.
            int vr = IncVersion();
            list.Clear();
        }
        #endregion

        #region IList Members

        private void AddInternal(T item)
        {
            // Attaching first means Add Changing handlers already see the item as Added. ListAdd
            // then attaches again, which only reassigns the same list.
            item.Attach(this);
            ((IDataItemList)this).RaiseItemChanging(item, DataItemAction.Add);
            this.ListAdd(item);
            ((IDataItemList)this).RaiseItemChanged(item, DataItemAction.Add);
        }

        private void RemoveInternal(T item)
        {
            // A never-saved item is dropped at once, with no events. Any other item goes through
            // Delete, which raises Delete events and keeps it in the list as Deleted; an item that
            // is already Deleted is left untouched.
            if (item.ItemState == DataItemState.Added)
            {
                this.ListRemove(item);
            }
            else
            {
                item.Delete();
            }
        }
        /// <summary>
        /// 增加记录。新增记录，如要保留请明确调用AcceptChanges。
        /// </summary>
        public void Add(TI item)
        {
            this.AddInternal((T)item);
        }
        /// <summary>
        /// 插入记录。新增记录，如要保留请明确调用AcceptChanges。
        /// </summary>
        public void Insert(int index, T item)
        {
            item.Attach(this);
            ((IDataItemList)this).RaiseItemChanging(item, DataItemAction.Add);
            list.Insert(index, item);
            ((IDataItemList)this).RaiseItemChanged(item, DataItemAction.Add);
        }
        /// <summary>
        /// 插入记录。新增记录，如要保留请明确调用AcceptChanges。
        /// </summary>
        public void Insert(int index, TI item)
        {
            Insert(index, (T)item);
        }

        /// <summary>
        /// 删除记录。如果是新增记录将立即删除，否则会做删除标记。
        /// </summary>
        public bool Remove(TI item)
        {
            int i = IndexOf(item);
            // Returns true for a found item even when it was only marked Deleted and stays in the
            // list.
            bool r = i >= 0;
            if (r)
            {
                RemoveInternal((T)item);
            }
            return r;
        }

        /// <summary>
        /// 删除记录。如果是新增记录将立即删除，否则会做删除标记。
        /// </summary>
        public void RemoveAt(int index)
        {
            RemoveInternal(list[index]);
        }
        /// <summary>
        /// 清空。如果是有些记录新增的记录将立即删除，否则会做删除标记。
        /// </summary>
        public void Clear()
        {
            // Uses a snapshot because Added items leave the list during the loop. After Clear,
            // Count still includes the saved items, now marked Deleted.
            foreach (T om in list.ToArray())
                RemoveInternal(om);
        }

        /// <summary>
        /// 按记录的引用在集合中查找，找到返回它的索引，否则返回 – 1。
        /// </summary>
        public int IndexOf(TI item)
        {
            return list.IndexOf((T)item);
        }
        /// <summary>
        /// 按记录的引用在集合中查找，找到返回true，否则返回 false。
        /// </summary>
        public bool Contains(TI item)
        {
            return list.Contains((T)item);
        }


        /// <summary>
        /// 将集合中的记录复制到数组的指定索引位置。
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// 将集合中的记录复制到数组的指定索引位置。
        /// </summary>
        public void CopyTo(TI[] array, int arrayIndex)
        {
            // Copies element by element with a cast to TI. The array needs Count free slots from
            // arrayIndex, or an IndexOutOfRangeException stops the copy part way.
            for (int i = 0; i < list.Count; i++)
                array[i + arrayIndex] = (TI)list[i];
        }

        /// <summary>
        /// 将集合中的记录复制到数组的指定索引位置。
        /// </summary>
        public void CopyTo(Array array, int arrayIndex)
        {
            ((ICollection)list).CopyTo(array, arrayIndex);
        }
        #endregion

        #region IEnumerable<TI> Members

        /// <summary>
        /// 返回循环访问集合的枚举器。
        /// </summary>
        public IEnumerator<TI> GetEnumerator()
        {
            // Wraps the List enumerator so callers see TI. The list's version check still applies,
            // so changing the list during a foreach throws on the next MoveNext.
            return new TIEnumerator(list.GetEnumerator());
        }
        /// <summary>
        /// TI枚举器
        /// </summary>
        [Serializable]
        public struct TIEnumerator:IEnumerator<TI>
        {
            IEnumerator<T> list;

            internal TIEnumerator(IEnumerator<T> list)
            {
                this.list = list;
            }

            #region IEnumerator<T> 成员

            object IEnumerator.Current
            {
                get { return list.Current; }
            }

            #endregion

            #region IEnumerator<T> 成员


            /// <summary>
            /// 获取集合中的当前元素。
            /// </summary>
            public TI Current
            {
                get { return (TI)list.Current; }
            }

            #endregion

            #region IDisposable 成员

            /// <summary>
            /// 执行与释放或重置非托管资源相关的应用程序定义的任务。
            /// </summary>
            public void Dispose()
            {
            }
            /// <summary>
            /// 将枚举数推进到集合的下一个元素。
            /// </summary>
            public bool MoveNext()
            {
                return list.MoveNext();
            }

            #endregion

            #region IEnumerator 成员


            void IEnumerator.Reset()
            {
                list.Reset();
            }

            #endregion
        }
        #endregion

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic path returns the List enumerator directly, so it yields T objects
            // without the TI wrapper.
            return list.GetEnumerator();
        }

        void IDataItemList.RaiseItemChanging(IDataItem row, DataItemAction action)
        {
            // Each raise builds fresh args and goes through the virtual On method, so a subclass
            // can observe or extend every notification.
            DataItemChangeEventArgs args = new DataItemChangeEventArgs(row, action);
            OnItemChanging(args);
        }

        void IDataItemList.RaiseItemChanged(IDataItem row, DataItemAction action)
        {
            DataItemChangeEventArgs args = new DataItemChangeEventArgs(row, action);
            OnItemChanged(args);
        }

        void IDataItemList.RaiseItemCommited(IDataItem row, DataItemState state)
        {
            DataItemCommitedEventArgs args = new DataItemCommitedEventArgs(row, state);
            OnItemCommited(args);
        }
        /// <summary>
        /// 激发主记录变更前事件
        /// </summary>
        protected virtual void OnItemChanging(DataItemChangeEventArgs e)
        {
            // Copied to a local so that an unsubscribe on another thread between the null check
            // and the call cannot leave a null delegate.
            DataItemChangeEventHandler h = ItemChanging;
            if (h != null) h(this, e);
        }
        /// <summary>
        /// 激发主记录变更后事件
        /// </summary>
        protected virtual void OnItemChanged(DataItemChangeEventArgs e)
        {
            DataItemChangeEventHandler h = ItemChanged;
            if (h != null) h(this, e);
        }
        /// <summary>
        /// 激发主记录提交后事件
        /// </summary>
        protected virtual void OnItemCommited(DataItemCommitedEventArgs e)
        {
            DataItemCommitedEventHandler h = ItemCommited;
            if (h != null) h(this, e);
            // Incremented after the handlers run, once per committed record. Items whose current
            // and original are the same object never commit, so they leave the version unchanged.
            IncVersion();
        }
        /// <summary>
        /// 同步版本号加一。
        /// </summary>
        public int IncVersion()
        {
            return version = version + 1;
        }
    }
}
