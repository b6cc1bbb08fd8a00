/*
 * Declares the collection of contact property labels. Each label is registered with an Id, label
 * name, display name, type and kind. Lookups always happen within one label type.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactPropertyLabelList : System.Collections.ICollection 
                , System.Collections.IEnumerable
    {
        IContactPropertyLabel this[int index] { get; }
        IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType type, 
                PropertyLabelKind kind);
        IContactPropertyLabel Find(int id, PropertyLabelType type);
        /// <summary>
        /// This overload looks a label up by a string id, still scoped to the given label type.
        /// </summary>
        IContactPropertyLabel Find(string id, PropertyLabelType type);
        IContactPropertyLabel[] GetLabels(PropertyLabelType type);
    }
}
