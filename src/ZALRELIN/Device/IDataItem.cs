/*
 * Defines the edit and change-tracking contract shared by data items and the lists that own them.
 * An item attaches to an owning IDataItemList. That list offers removal and raises changing,
 * changed and committed notifications for its items.
 */
namespace ZALRELIN.Device
{
    public interface IDataItem
    {
        DataItemState ItemState { get; }
        void Attach(IDataItemList owner);
        void Detach();
        void BeginEdit();
        void EndEdit();
        void CancelEdit();
        void AcceptChanges();
        void RejectChanges();
        void Delete();
        void SetModified();
    }
    
    public interface IDataItemList
    {
        void ListRemove(IDataItem row);
        void RaiseItemChanging(IDataItem row, DataItemAction action);
        void RaiseItemChanged(IDataItem row, DataItemAction action);
        void RaiseItemCommited(IDataItem row, DataItemState state);
    }
    
    public interface IDataItemListEvent
    {
        event DataItemCommitedEventHandler ItemCommited;
    }
}
