/*
 * Finds an item by integer id and changes one id to another.
 */
namespace ZALRELIN.Device.Android
{
    public interface IContactPropertyCollection
    {
        IIntIdKeyDataItem Find(int id);

        void UpdateId(int oldid, int newid);
    }
}
