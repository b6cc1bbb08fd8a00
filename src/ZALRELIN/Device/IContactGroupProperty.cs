/*
 * Ties a contact to a group through a settable GroupId, with a read-only Name.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContactGroupProperty: ICloneable, IIntIdKeyDataItem, IDataItem
    {
        int GroupId { get; set; }
        string Name { get; }
    }
}
