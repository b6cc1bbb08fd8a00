/*
 * Holds the typed collections of contact properties, with one list class per property kind, each
 * built on DataItemList with a concrete item type and the interface it exposes. A list can be
 * filled from an existing sequence by cloning each element and then calling AcceptChanges, or
 * grown with Add overloads that construct and append a new item. Lookups are linear scans by Id,
 * and UpdateId re-keys one item in place. Each list answers Find through its own interface and
 * through IContactPropertyCollection, so a caller can search any kind by integer Id and get an
 * IIntIdKeyDataItem back.
 */
using System;
using System.Collections.Generic;
using static ZALRELIN.Device.Android.Protocols.Packets.ContactResponse;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using AndroidApps;

namespace ZALRELIN.Device.Android
{
    #region Property List
    /// <summary>
    /// Implement <see cref="IContactGroupPropertyList"/>
    /// </summary>
    public class ContactGroupPropertyList : DataItemList<ContactGroupProperty, IContactGroupProperty>, IContactGroupPropertyList, IContactPropertyCollection
    {
        /// <summary>
        /// Handed to every ContactGroupProperty that Add(int) creates so its Name lookup works;
        /// items cloned in the other constructor keep the manager reference they were cloned from.
        /// </summary>
        private ContactManager2 m_contact;
        internal ContactGroupPropertyList(ContactManager2 contact)
        {
            m_contact = contact;
        }

        /// <summary>
        /// Each element must implement ICloneable, otherwise the cast throws InvalidCastException.
        /// Cloning means later edits through this list change copies, not the source items'
        /// records.
        /// </summary>
        internal ContactGroupPropertyList(ContactManager2 contact, IEnumerable<IContactGroupProperty> data)
        {
            m_contact = contact;
            foreach ( IContactGroupProperty item in data)
            {
                IContactGroupProperty adding = (IContactGroupProperty)((ICloneable)item).Clone();
                Add(adding);
            }
            // Runs once after every clone has been added, so the loaded items become the list's
            // accepted starting contents instead of pending additions.
            AcceptChanges();
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactGroupProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactGroupProperty"/>.</returns>
        public IContactGroupProperty Add(int groupid)
        {
            // The new item's Id is random; the groupid argument only sets GroupId, so the returned
            // node's Id is the value to use with Find or UpdateId.
            IContactGroupProperty node = new ContactGroupProperty(m_contact, groupid);
            Add(node); 
            return node;
        }

        /// <summary>
        /// Gives the generic property-collection interface the same linear lookup as the typed
        /// Find.
        /// </summary>
        IIntIdKeyDataItem IContactPropertyCollection.Find(int id) { return Find(id); }

        /// <summary>
        /// 判断是否包含指定的GroupID
        /// </summary>
        public bool Contains(int groupid)
        {
            // Matches on GroupId, not Id: Contains(7) is true if any item belongs to group 7,
            // whatever that item's own Id is.
            foreach (ContactGroupProperty item in this)
            {
                if (item.GroupId == groupid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 查找指定 ID 的 <see cref="ContactGroupProperty"/>
        /// </summary>
        public ContactGroupProperty Find(int id)
        {
            // Linear scan in enumeration order. The first item whose Id matches is returned, so if
            // two random ids coincide only the earlier one can be found; a miss returns null.
            foreach (ContactGroupProperty item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        #region IContactGroupPropertyList 成员
        IContactGroupProperty IContactGroupPropertyList.Find(int id) { return this.Find(id); }
        /// <summary>
        /// Does nothing when no item has oldid. If newid is already in use, both items share it and
        /// Find returns the earlier one.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            ContactGroupProperty item = Find(oldid);
            if (item != null) { item.Id = newid; }
        }

        /// <summary>
        /// Exposes the base RejectChanges through the list interface without changes of its own.
        /// </summary>
        void IContactGroupPropertyList.RejectChanges() { base.RejectChanges(); }
        #endregion
    }

    /// <summary>
    /// Implement <see cref="IContactNormalPropertyList"/>
    /// </summary>
    public class ContactNormalPropertyList : DataItemList<ContactNormalProperty, IContactNormalProperty>, IContactNormalPropertyList, IContactPropertyCollection
    {
        public ContactNormalPropertyList() { }

        /// <summary>
        /// Same pattern as the group list: each element is cloned through ICloneable, and
        /// AcceptChanges after the loop marks the copies as the baseline.
        /// </summary>
        public ContactNormalPropertyList(IEnumerable<IContactNormalProperty> collection)
        {
            foreach (IContactNormalProperty item in collection)
            {
                IContactNormalProperty adding = (IContactNormalProperty)((ICloneable)item).Clone();
                Add(adding);
            }
            AcceptChanges();
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactNormalProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactNormalProperty"/>.</returns>
        public IContactNormalProperty Add(string name, string value)
        {
            // The created property keeps a random Id until UpdateId or the Id setter changes it.
            IContactNormalProperty node = new ContactNormalProperty(name, value);
            Add(node);
            return node;
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactNormalProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactNormalProperty"/>.</returns>
        public IContactNormalProperty Add(int labelId, string value)
        {
            // The label id becomes the label text through int.ToString, e.g. 3 gives the name "3";
            // the value is passed on unchanged.
            return Add(labelId.ToString(), value);
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id) { return Find(id); }

        /// <summary>
        /// 查找指定 ID 的 <see cref="ContactNormalProperty"/>
        /// </summary>
        public ContactNormalProperty Find(int id)
        {
            // Returns the first property with a matching Id, or null when none matches.
            foreach (ContactNormalProperty item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        #region IContactNormalPropertyList 成员
        IContactNormalProperty IContactNormalPropertyList.Find(int id) { return this.Find(id); }
        /// <summary>
        /// Re-keys at most one item, the first whose Id equals oldid; a missing oldid is ignored.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            ContactNormalProperty item = Find(oldid);
            if (item != null) { item.Id = newid; }            
        }

        void IContactNormalPropertyList.RejectChanges() { base.RejectChanges(); }
        #endregion
    }

    /// <summary>
    /// Implement <see cref="IContactIMPropertyList"/>
    /// </summary>
    public class ContactIMPropertyList : DataItemList<ContactIMProperty, IContactIMProperty>, IContactIMPropertyList, IContactPropertyCollection
    {
        public ContactIMPropertyList() { }

        /// <summary>
        /// Clones each source entry, including its provider, and accepts the result as the list's
        /// starting state.
        /// </summary>
        public ContactIMPropertyList(IEnumerable<IContactIMProperty> collection)
        {
            foreach (IContactIMProperty item in collection)
            {
                IContactIMProperty adding = (IContactIMProperty)((ICloneable)item).Clone();
                Add(adding);
            }
            AcceptChanges();
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactIMProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactIMProperty"/>.</returns>
        public IContactIMProperty Add(string name, string value)
        {
            // Sets the label and value only; ServiceProvider stays empty until assigned.
            ContactIMProperty node = new ContactIMProperty(name, value);
            Add(node);
            return node;
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactIMProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactIMProperty"/>.</returns>
        public IContactIMProperty Add(int labelId, string value)
        {
            // Converts the label id to its decimal string, e.g. 12 becomes "12", and delegates to
            // Add(string, string).
            return Add(labelId.ToString(), value);
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id) { return Find(id); }

        /// <summary>
        /// 查找指定 ID 的 <see cref="ContactIMProperty"/>
        /// </summary>
        public ContactIMProperty Find(int id)
        {
            // First match by Id wins; returns null when no entry matches.
            foreach (ContactIMProperty item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        #region IContactIMPropertyList 成员
        IContactIMProperty IContactIMPropertyList.Find(int id) { return this.Find(id); }
        /// <summary>
        /// Changes only the first entry whose Id is oldid; nothing happens if none is found.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            ContactIMProperty item = Find(oldid);
            if (item != null) { item.Id = newid; }
        }

        void IContactIMPropertyList.RejectChanges() { base.RejectChanges(); }
        #endregion
    }

    /// <summary>
    /// Implement <see cref="IContactAddressPropertyList"/>
    /// </summary>
    public class ContactAddressPropertyList : DataItemList<AddressProperty, IAddressProperty>, IContactAddressPropertyList, IContactPropertyCollection
    {
        public ContactAddressPropertyList() { }
        /// <summary>
        /// Source items must be ICloneable. AcceptChanges runs after the loop so the cloned
        /// addresses count as already accepted.
        /// </summary>
        public ContactAddressPropertyList(IEnumerable<IAddressProperty> collection)
        {
            foreach (IAddressProperty item in collection)
            {
                IAddressProperty adding = (IAddressProperty)((ICloneable)item).Clone();
                Add(adding);
            }
            AcceptChanges();
        }

        /// <summary>
        /// 创建并添加 <see cref="IAddressProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IAddressProperty"/>.</returns>
        public IAddressProperty Add( string name)
        {
            // Creates an address carrying only the given label; its other fields are left for the
            // caller to fill through the returned interface.
            AddressProperty node = new AddressProperty(name);
            Add(node);
            return node;
        }

        /// <summary>
        /// 创建并添加 <see cref="IAddressProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IAddressProperty"/>.</returns>
        public IAddressProperty Add(int labelId)
        {
            // The label id is passed as its decimal string, e.g. 4 becomes "4".
            return Add(labelId.ToString());
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id) { return Find(id); }

        #region IContactAddressPropertyList 成员

        /// <summary>
        /// Both interface Find forms forward to the typed Find below, so every lookup path uses the
        /// same first-match scan.
        /// </summary>
        IAddressProperty IContactAddressPropertyList.Find(int id) { return Find(id); }     
        /// <summary>
        /// 查找指定 ID 的 <see cref="AddressProperty"/>
        /// </summary>
        public AddressProperty Find(int id)
        {
            // Linear scan returning the first address with this Id, or null.
            foreach (AddressProperty item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Replaces the Id of the first address that has oldid; a missing oldid leaves the list
        /// unchanged.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            AddressProperty item = Find(oldid);
            if (item != null) { item.Id = newid; }
        }

        void IContactAddressPropertyList.RejectChanges() { base.RejectChanges(); }
    }

    /// <summary>
    /// Implement <see cref="IContactStringPropertyList"/>
    /// </summary>
    public class ContactStringPropertyList : DataItemList<StringProperty, IContactStringProperty>, IContactStringPropertyList, IContactPropertyCollection
    {
        public ContactStringPropertyList() { }

        /// <summary>
        /// Copies each source string through ICloneable and then accepts the copies as the list's
        /// unchanged starting contents.
        /// </summary>
        public ContactStringPropertyList(IEnumerable<IContactStringProperty> collection)
        {
            foreach (IContactStringProperty item in collection)
            {
                IContactStringProperty adding = (IContactStringProperty)((ICloneable)item).Clone();
                Add(adding);
            }
            AcceptChanges();
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactStringProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactStringProperty"/>.</returns>
        public IContactStringProperty Add( string value)
        {
            // The new string item starts with a random Id from StringRecord's constructor.
            StringProperty node = new StringProperty( value);
            Add(node);
            return node;
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id) { return Find(id); }

        #region IContactStringPropertyList 成员
        IContactStringProperty IContactStringPropertyList.Find(int id) { return Find(id); }     
        /// <summary>
        /// 查找指定 ID 的 <see cref="StringProperty"/>
        /// </summary>
        public StringProperty Find(int id)
        {
            // First match by Id is returned, null if none; values are not compared.
            foreach (StringProperty item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// A no-op when oldid is absent; no check is made that newid is unused.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            StringProperty item = Find(oldid);
            if (item != null) { item.Id = newid; }
        }

        void IContactStringPropertyList.RejectChanges() { base.RejectChanges(); }
    }

    /// <summary>
    /// Implement <see cref="IContactOrganizationPropertyList"/>
    /// </summary>
    public class ContactOrganizationPropertyList : DataItemList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList, IContactPropertyCollection
    {
        public ContactOrganizationPropertyList() { }
        /// <summary>
        /// Clones each organization and accepts them together after the loop, so none count as
        /// pending additions.
        /// </summary>
        public ContactOrganizationPropertyList(IEnumerable<IOrganizationProperty> collection)
        {
            foreach (IOrganizationProperty item in collection)
            {
                IOrganizationProperty adding = (IOrganizationProperty)((ICloneable)item).Clone();
                Add(adding);
            }
            AcceptChanges();
        }

        /// <summary>
        /// 创建并添加 <see cref="IOrganizationProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IOrganizationProperty"/>.</returns>
        public IOrganizationProperty Add(string name, string company, string title)
        {
            // The name argument is the organization's label; company and title are passed to the
            // constructor unchanged.
            OrganizationProperty node = new OrganizationProperty(name, company, title);
            Add(node);
            return node;
        }

        /// <summary>
        /// 创建并添加 <see cref="IOrganizationProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IOrganizationProperty"/>.</returns>
        public IOrganizationProperty Add(int labelId, string company, string title)
        {
            // Turns the label id into its decimal text, e.g. 1 becomes "1", before creating the
            // organization.
            return Add(labelId.ToString(), company, title);
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id) { return Find(id); }

        #region IContactOrganizationPropertyList 成员

        IOrganizationProperty IContactOrganizationPropertyList.Find(int id) { return Find(id); }

        /// <summary>
        /// 查找指定 ID 的 <see cref="OrganizationProperty"/>
        /// </summary>
        public OrganizationProperty Find(int id)
        {
            // Returns the first organization with a matching Id, or null.
            foreach (OrganizationProperty item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Only the first organization with oldid is re-keyed.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            OrganizationProperty item = Find(oldid);
            if (item != null) { item.Id = newid; }
        }

        void IContactOrganizationPropertyList.RejectChanges() { base.RejectChanges(); }
    }

    /// <summary>
    /// Implement <see cref="IContactDatePropertyList"/>
    /// </summary>
    public class ContactDatePropertyList : DataItemList<ContactDateProperty, IContactDateProperty>, IContactDatePropertyList, IContactPropertyCollection
    {
        public ContactDatePropertyList() { }
        /// <summary>
        /// Every source date property is cloned, so the list never shares items with the collection
        /// it was built from, and AcceptChanges then fixes the copies as its baseline.
        /// </summary>
        public ContactDatePropertyList(IEnumerable<IContactDateProperty> collection)
        {
            foreach (IContactDateProperty item in collection)
            {
                IContactDateProperty adding = (IContactDateProperty)((ICloneable)item).Clone();
                Add(adding);
            }
            AcceptChanges();
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactDateProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactDateProperty"/>.</returns>
        public IContactDateProperty Add(string name, DateTime value)
        {
            // The label and DateTime value go straight to the ContactDateProperty constructor.
            IContactDateProperty node = new ContactDateProperty(name, value);
            Add(node);
            return node;
        }

        /// <summary>
        /// 创建并添加 <see cref="IContactDateProperty"/>
        /// </summary>
        /// <returns>已创建的 <see cref="IContactDateProperty"/>.</returns>
        public IContactDateProperty Add(int labelId, DateTime value)
        {
            // The label id is formatted as its decimal string, e.g. 2 becomes "2", and then
            // handled like a named label.
            return Add(labelId.ToString(), value);
        }

        IIntIdKeyDataItem IContactPropertyCollection.Find(int id) { return Find(id); }

        #region IContactDatePropertyList 成员

        IContactDateProperty IContactDatePropertyList.Find(int id) { return Find(id); }
        /// <summary>
        /// 查找指定 ID 的 <see cref="ContactDateProperty"/>
        /// </summary>
        public ContactDateProperty Find(int id)
        {
            // Scans in list order and returns the first date property with this Id, or null.
            foreach (ContactDateProperty item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Re-keys the first date property with oldid and ignores the call when none matches.
        /// </summary>
        public void UpdateId(int oldid, int newid)
        {
            ContactDateProperty item = Find(oldid);
            if (item != null) { item.Id = newid; }
        }

        void IContactDatePropertyList.RejectChanges() { base.RejectChanges(); }
    }
    #endregion
}
