/*
 * Declares a postal address entry of a contact. It is named, cloneable, keyed by an integer Id and
 * tracked through the IDataItem edit cycle.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IAddressProperty : INamedProperty, ICloneable, IIntIdKeyDataItem, IDataItem
    {
        string Country { get; set; }
        string Province { get; set; }
        string City { get; set; }
        string Street { get; set; }
        string Address { get; set; }
        string PostalCode { get; set; }
        string POBox { get; set; }
        string ExtendedData { get; set; }
    }
}
