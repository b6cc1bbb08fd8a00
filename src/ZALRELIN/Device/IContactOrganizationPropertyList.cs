/*
 * Declares a contact's organization list. Each Add takes a label name or a label Id plus a company
 * and a title, and Find uses the entry's integer Id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactOrganizationPropertyList :System.Collections.Generic.IList<IOrganizationProperty>
    {
        IOrganizationProperty Add(string name, string company, string title);
        IOrganizationProperty Add(int labelId, string company, string title);
        IOrganizationProperty Find(int id);
        void RejectChanges();
    }
}
