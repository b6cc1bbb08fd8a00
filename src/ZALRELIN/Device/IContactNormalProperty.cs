/*
 * Declares a named, cloneable string value of a contact, with an integer Primary value.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContactNormalProperty : INamedProperty, ICloneable, IIntIdKeyDataItem, IDataItem
    {
        string Value { get; set; }
        int Primary { get; set; }
    }
}
