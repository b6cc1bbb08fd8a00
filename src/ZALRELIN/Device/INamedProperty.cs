/*
 * A cloneable data item keyed by an int id that carries an editable name.
 */
using System;

namespace ZALRELIN.Device
{
  public interface INamedProperty : ICloneable, IIntIdKeyDataItem, IDataItem
  {
    string Name { get; set; }
  }
}
