/*
 * Gives data items an integer Id key, shared by contacts, groups, audio categories and contact
 * properties.
 */
namespace ZALRELIN.Device
{
    public interface IIntIdKeyDataItem
    {
        int Id { get; }
    }
}
