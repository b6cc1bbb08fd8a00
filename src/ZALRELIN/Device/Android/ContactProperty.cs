/*
 * Wraps the contact properties exchanged with the device as editable items: a group membership, a
 * labelled text value, an instant-messaging entry and a plain string. Each wrapper keeps its
 * fields in a nested record held as the DataItem base's Record, and its properties read and write
 * that record directly. Records move to and from the protocol packet types GroupItem, TextItem and
 * NamelessItem. FromNode copies an incoming packet, and ToNode builds an outgoing one whose
 * content depends on the item's DataItemState. Each record type draws its starting Id from its own
 * shared Random, and Clone copies the wrapper and then clones its record separately.
 */
using System;
using ZALRELIN.Device.Android.Protocols.Packets;
using static ZALRELIN.Device.Android.Protocols.Packets.ContactResponse;
using AndroidApps;

namespace ZALRELIN.Device.Android
{
    #region Property Classes
    /// <summary>
    /// Implement <see cref="IContactGroupProperty"/>.
    /// </summary>
    public class ContactGroupProperty : DataItem<ContactGroupProperty.GroupRecord>, IContactGroupProperty
    {
        /// <summary>
        /// 内部使用的数据结构
        /// </summary>
        public class GroupRecord : DataRecord
        {
            /// <summary>
            /// Key of the record, compared by the list's Find and UpdateId; it holds a random value
            /// until FromNode or the Id setter replaces it.
            /// </summary>
            public int id;
            /// <summary>
            /// The group the contact belongs to, kept apart from id; the Name property resolves it
            /// through the contact manager's group list.
            /// </summary>
            public int groupid;

            /// <summary>
            /// System.Random is not safe for concurrent use, so the constructor draws from this
            /// static instance only inside lock (s_ran).
            /// </summary>
            private static readonly Random s_ran = new Random();

            public GroupRecord()
            {
                // A new record starts with a random non-negative Id, which serves as its key until
                // it is re-keyed. All records draw from one shared generator.
                lock (s_ran) { id = s_ran.Next(); }
            }

            /// <summary>
            /// Overwrites the random id with the packet's id, so an item built from device data
            /// carries the device's key.
            /// </summary>
            public void FromNode(GroupItem node)
            {
                id = node.id;
                groupid = node.groupid;
            }

            /// <summary>
            /// The id is copied for every state. Added sets the Add flag and the group id. Modified
            /// sends the group id but leaves state as GroupItem's constructor set it. Deleted sends
            /// only the id with the Remove flag. Any other state yields a node with just the id.
            /// </summary>
            public GroupItem ToNode(DataItemState state)
            {
                GroupItem item = new GroupItem();
                item.id = id;
                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        if (state == DataItemState.Added) { item.state = DataUpdateState.Add; }
                        item.id = id;
                        item.groupid = groupid;
                        break;
                    case DataItemState.Deleted:
                        item.state = DataUpdateState.Remove;
                        break;
                }
                return item;
            }
        }

        /// <summary>
        /// Used only by Name to reach the group list; MemberwiseClone in Clone copies this
        /// reference, so clones look groups up in the same manager.
        /// </summary>
        private ContactManager2 m_contact;
        /// <summary>
        /// Creates a new membership whose Id stays the random value from GroupRecord's constructor;
        /// only the group id is set.
        /// </summary>
        internal ContactGroupProperty(ContactManager2 contact, int g)
        {
            m_contact = contact;
            Record.groupid = g;
        }

        /// <summary>
        /// Builds the item from a device packet, taking both the id and the group id from it.
        /// </summary>
        internal ContactGroupProperty(ContactManager2 contact, GroupItem node )
        {
            m_contact = contact;
            Record.FromNode(node);
        }

        /// <summary>
        /// 此资料的唯一识别码
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// 联络人所属群组 Id
        /// </summary>
        public int GroupId
        {
            get { return Record.groupid; }
            set { Record.groupid = value; }
        }

        /// <summary>
        /// 联络人所属群组名
        /// </summary>
        public string Name
        {
            // Resolved on every read rather than stored, so a renamed group shows its current
            // name; if GroupId 5 has no group in the list, the result is an empty string, not
            // null.
            get
            {
                IContactGroup group = m_contact.GroupList.Find(GroupId);
                if (group != null)
                { return group.Name; }
                return string.Empty;
            }
        }

        /// <summary>
        /// MemberwiseClone copies only references, so Record is replaced with the result of
        /// Record.Clone() rather than left shared between the copy and the original.
        /// </summary>
        public virtual object Clone()
        {
            ContactGroupProperty item = (ContactGroupProperty)MemberwiseClone();
            item.Record = (ContactGroupProperty.GroupRecord)Record.Clone();
            return item;
        }
    }

    /// <summary>
    /// Implement <see cref="IContactNormalProperty"/>.
    /// </summary>
    public class ContactNormalProperty : DataItem<ContactNormalProperty.NormalRecord>, IContactNormalProperty
    {
        /// <summary>
        /// 内部使用的结构
        /// </summary>
        public class NormalRecord : DataRecord
        {
            /// <summary>
            /// Random until FromNode, the NamelessItem constructor or the Id setter replaces it.
            /// </summary>
            public int id;
            /// <summary>
            /// Label text; the list's Add(int labelId, ...) overloads store a number here as a
            /// string, e.g. 2 becomes "2".
            /// </summary>
            public string name;
            public string value;
            /// <summary>
            /// Passed through to and from TextItem.primary unchanged; no code here interprets it.
            /// </summary>
            public int primary;

            private static readonly Random s_ran = new Random();

            public NormalRecord()
            {
                lock (s_ran) { id = s_ran.Next(); }
            }

            public void FromNode(TextItem node)
            {
                id = node.id;
                name = node.name;
                value = node.value;
                primary = node.primary;
            }

            /// <summary>
            /// Added and Modified both send name, value and primary, but only Added sets the Add
            /// flag. Deleted sends the id with Remove. Other states send the id alone.
            /// </summary>
            public TextItem ToNode(DataItemState state)
            {
                TextItem item = new TextItem();
                item.id = id;                
                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        if ( state == DataItemState.Added ){ item.state = DataUpdateState.Add; }
                        item.name = name;
                        item.value = value;
                        item.primary = primary;
                        break;
                    case DataItemState.Deleted:
                        item.state = DataUpdateState.Remove;
                        break;
                }
                return item;
            }

            /// <summary>
            /// Follows the same state mapping as ToNode, but the NamelessItem carries only id and
            /// value, so name and primary are dropped.
            /// </summary>
            public NamelessItem ToNamelessItem(DataItemState state)
            {
                NamelessItem item = new NamelessItem();
                item.id = id;
                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        if (state == DataItemState.Added) { item.state = DataUpdateState.Add; }
                        item.value = value;
                        break;
                    case DataItemState.Deleted:
                        item.state = DataUpdateState.Remove;
                        break;
                }
                return item;
            }
        }

        public ContactNormalProperty(TextItem node)
        {
            Record.FromNode(node);
        }

        /// <summary>
        /// A NamelessItem has no label, so name stays null and primary stays 0.
        /// </summary>
        public ContactNormalProperty(NamelessItem node)
        {
            Record.id = node.id;
            Record.value = node.value;
        }

        /// <summary>
        /// A new property keeps the random id drawn by NormalRecord's constructor.
        /// </summary>
        public ContactNormalProperty( string name, string value )
        {
            Record.name = name;
            Record.value = value;
        }

        /// <summary>
        /// 此资料的唯一识别码
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// 标签名
        /// </summary>
        public string Name
        {
            get { return Record.name; }
            set { Record.name = value; }
        }

        /// <summary>
        /// 内容
        /// </summary>
        public string Value
        {
            get { return Record.value; }
            set { Record.value = value; }
        }

        public int Primary
        {
            get { return Record.primary; }
            set { Record.primary = value; }
        }

        public virtual object Clone()
        {
            ContactNormalProperty item = (ContactNormalProperty)MemberwiseClone();
            item.Record = (ContactNormalProperty.NormalRecord)Record.Clone();
            return item;
        }
    }

    /// <summary>
    /// Implement <see cref="IContactIMProperty"/>.
    /// </summary>
    public class ContactIMProperty : DataItem<ContactIMProperty.NormalRecord>, IContactIMProperty
    {
        /// <summary>
        /// Copies id, label, value and primary from the packet through NormalRecord.FromNode.
        /// </summary>
        public ContactIMProperty(TextItem node)
        {
            Record.FromNode(node);
        }

        /// <summary>
        /// Sets only id and value; name, provider and primary keep their defaults.
        /// </summary>
        public ContactIMProperty(NamelessItem node)
        {
            Record.id = node.id;
            Record.value = node.value;
        }

        /// <summary>
        /// A locally created entry keeps the random id from its record's constructor, and provider
        /// stays null.
        /// </summary>
        public ContactIMProperty(string name, string value)
        {
            Record.name = name;
            Record.value = value;
        }

        /// <summary>
        /// 此资料的唯一识别码
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// 标签名
        /// </summary>
        public string Name
        {
            get { return Record.name; }
            set { Record.name = value; }
        }

        /// <summary>
        /// Sent to the device only as a fallback label: ToNode uses it as the node's name when name
        /// is null or empty.
        /// </summary>
        public string ServiceProvider
        {
            get { return Record.provider; }
            set { Record.provider = value; }
        }
        
        /// <summary>
        /// 内容
        /// </summary>
        public string Value
        {
            get { return Record.value; }
            set { Record.value = value; }
        }

        public int Primary
        {
            get { return Record.primary; }
            set { Record.primary = value; }
        }

        /// <summary>
        /// Record is cloned separately so the copy and the original do not edit the same record
        /// reference.
        /// </summary>
        public virtual object Clone()
        {
            ContactIMProperty item = (ContactIMProperty)MemberwiseClone();
            item.Record = (ContactIMProperty.NormalRecord)Record.Clone();
            return item;
        }
        /// <summary>
        /// 内部使用的结构
        /// </summary>
        public class NormalRecord : DataRecord
        {
            public int id;
            public string name;
            public string provider;
            public string value;
            public int primary;

            /// <summary>
            /// Separate from the generators of the other record types; draws happen under lock
            /// (s_ran) because Random is not thread-safe.
            /// </summary>
            private static readonly Random s_ran = new Random();

            public NormalRecord()
            {
                lock (s_ran) { id = s_ran.Next(); }
            }

            public void FromNode(TextItem node)
            {
                id = node.id;
                name = node.name;
                provider = node.name;
                value = node.value;               
                primary = node.primary;
            }

            /// <summary>
            /// Maps states the same way as the other records, but an empty label is replaced with
            /// the provider before sending.
            /// </summary>
            public TextItem ToNode(DataItemState state)
            {
                TextItem item = new TextItem();
                item.id = id;
                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        if (state == DataItemState.Added) { item.state = DataUpdateState.Add; }
                        item.name = name;
                        // Example: name "" and provider "X" give item.name "X"; with name "Work",
                        // the provider is not sent at all.
                        if (string.IsNullOrEmpty(item.name)) { item.name = provider; }
                        item.value = value;                        
                        item.primary = primary;
                        break;
                    case DataItemState.Deleted:
                        item.state = DataUpdateState.Remove;
                        break;
                }
                return item;
            }

            /// <summary>
            /// Carries only id and value, so label, provider and primary are dropped for this
            /// packet form.
            /// </summary>
            public NamelessItem ToNamelessItem(DataItemState state)
            {
                NamelessItem item = new NamelessItem();
                item.id = id;
                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        if (state == DataItemState.Added) { item.state = DataUpdateState.Add; }
                        item.value = value;
                        break;
                    case DataItemState.Deleted:
                        item.state = DataUpdateState.Remove;
                        break;
                }
                return item;
            }
        }
    }

    /// <summary>
    /// Implement <see cref="IContactStringProperty"/>.
    /// </summary>
    public class StringProperty : DataItem<StringProperty.StringRecord>, IContactStringProperty
    {
        /// <summary>
        /// 内部使用的结构
        /// </summary>
        public class StringRecord : DataRecord
        {
            public int id;
            public string value;

            private static readonly Random s_ran = new Random();

            public StringRecord()
            {
                lock (s_ran) { id = s_ran.Next(); }
            }

            /// <summary>
            /// Replaces the random id with the packet's id together with the value.
            /// </summary>
            public void FromNode(NamelessItem node)
            {
                id = node.id;
                value = node.value;
            }

            /// <summary>
            /// Unlike the other records, Added and Modified are separate cases: Added sets the Add
            /// flag and the value, Modified sends the value with state left as NamelessItem's
            /// constructor set it, and Deleted sends the id with Remove.
            /// </summary>
            public NamelessItem ToNode(DataItemState state)
            {
                NamelessItem item = new NamelessItem();
                item.id = id;
                switch (state)
                {
                    case DataItemState.Added:
                        item.state = DataUpdateState.Add;
                        item.value = value;
                        break;
                    case DataItemState.Modified:
                        item.value = value;
                        break;
                    case DataItemState.Deleted:
                        item.state = DataUpdateState.Remove;
                        break;
                }                
                return item;
            }
        }

        /// <summary>
        /// The new item keeps the random id drawn by StringRecord's constructor.
        /// </summary>
        public StringProperty(string value)
        {
            Record.value = value;
        }

        public StringProperty(NamelessItem node)
        {
            Record.FromNode(node);
        }

        /// <summary>
        /// 此资料的唯一识别码
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// 内容
        /// </summary>
        public string Value
        {
            get { return Record.value; }
            set { Record.value = value; }
        }

        /// <summary>
        /// Record is replaced with its own clone so the copy does not keep the original's record
        /// reference.
        /// </summary>
        public virtual object Clone()
        {
            StringProperty item = (StringProperty)MemberwiseClone();
            item.Record = (StringProperty.StringRecord)Record.Clone();
            return item;
        }
    }
    #endregion    
}
