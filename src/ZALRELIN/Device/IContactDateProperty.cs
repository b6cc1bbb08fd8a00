/*
 * Declares a named, cloneable date entry of a contact, keyed by integer Id.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContactDateProperty: INamedProperty, ICloneable, IIntIdKeyDataItem, IDataItem
    {
        DateTime Value { get; set; }
    }
}
