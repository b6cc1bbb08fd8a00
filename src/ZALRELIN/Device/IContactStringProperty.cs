/*
 * Declares a cloneable plain string value of a contact, used for nicknames and notes, keyed by
 * integer Id.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContactStringProperty: ICloneable, IIntIdKeyDataItem, IDataItem
    {
        string Value { get; set; }
    }
}
