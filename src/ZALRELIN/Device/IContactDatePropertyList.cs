/*
 * Declares a contact's list of dates. Each Add takes a label name or a label Id together with the
 * date, and Find uses the entry's integer Id.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactDatePropertyList : System.Collections.Generic.IList<IContactDateProperty>
    {
        IContactDateProperty Add(string name, DateTime time);
        IContactDateProperty Add(int labelId, DateTime time);
        IContactDateProperty Find(int id);
        void RejectChanges();
    }
}
