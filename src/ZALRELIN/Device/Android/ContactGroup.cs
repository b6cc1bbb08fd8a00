/*
 * Models one contact group on the phone as a change-tracked item tied to the ContactManager2 it
 * came from. GroupRecord converts to and from ContactGroupNode. The outer class exposes the
 * record's fields, lists members by scanning the manager's contacts, and turns pending changes
 * into IQ set requests. GetSaveTask picks an add, remove or update query from ItemState and
 * returns an unstarted task, which Save then starts on the manager's device session. For an add,
 * Save_Response takes the id in the phone's reply and accepts the change.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Security.Permissions;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using AndroidApps;

namespace ZALRELIN.Device.Android {
    public class ContactGroup : DataItem<ContactGroup.GroupRecord>, IContactGroup {

        private ContactManager2 manager;
        /// <summary>
        /// Stored count set from outside; it is not derived from the Members scan.
        /// </summary>
        private int memberCount;

        internal ContactGroup(ContactManager2 manager, string name) {
            this.manager = manager;
            this.Record.name = name;
        }

        internal ContactGroup(ContactManager2 manager, ContactGroupNode node) {
            this.manager = manager;
            this.Record.FromNode(node);
        }

        public class GroupRecord : DataRecord {
            public int id;
            public string systemid;
            public string name;
            public string note;
            public string accountname;
            public string accounttype;
            public string sourceid;
            public int version;
            public bool dirty;

            public GroupRecord() {
                lock (idGenerator) { this.id = idGenerator.Next(); }
            }

            private static readonly Random idGenerator = new Random();

            public void FromNode(ContactGroupNode node) {
                this.id = node.id;
                this.systemid = node.systemid;
                this.name = node.name;
                this.note = node.note;
                this.accountname = node.accountname;
                this.accounttype = node.accounttype;
                this.sourceid = node.sourceid;
                this.version = node.version;
                this.dirty = node.dirty != 0;
            }

            /// <summary>
            /// No node state is set here; the add, remove or update intent travels as the
            /// MediaAction of the query built in Save. Added and Modified copy every field, while
            /// Deleted and any other state send only the id.
            /// </summary>
            public ContactGroupNode ToNode(DataItemState state) {
                ContactGroupNode node = new ContactGroupNode();
                node.id = this.id;
                switch (state) {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        node.systemid = this.systemid;
                        node.name = this.name;
                        node.note = this.note;
                        node.accountname = this.accountname;
                        node.accounttype = this.accounttype;
                        node.sourceid = this.sourceid;
                        node.version = this.version;
                        node.dirty = this.dirty ? 1 : 0;
                        break;
                }
                return node;
            }
        }

        #region IContactGroup Members

        /// <summary>
        /// Scans every contact of the manager and each of its group memberships, so the cost grows
        /// with contacts times memberships. The break after a match adds each contact at most once,
        /// even if it lists the group twice.
        /// </summary>
        public IContact[] Members {
            get {
                int id = this.Id;
                List<IContact> members = new List<IContact>();
                foreach (Contact contact in this.manager.ContactCollection) {
                    foreach (ContactGroupProperty property in contact.Groups) {
                        if (property.GroupId == id) {
                            members.Add(contact);
                            break;
                        }
                    }
                }

                return members.ToArray();
            }
        }

        #endregion

        #region IContactGroupBase Members

        public int Id {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public string Name {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }
        
        public string Note {
            get { return this.Record.note; }
            set { this.Record.note = value; }
        }

        public string AccountName {
            get { return this.Record.accountname; }
            set { this.Record.accountname = value; }
        }

        public string AccountType {
            get { return this.Record.accounttype; }
            set { this.Record.accounttype = value; }
        }

        public int MemberCount {
            get { return this.memberCount; }
            set { this.memberCount = value; }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Builds a new group rather than a member-wise copy, so only the name, id, member count
        /// and account fields carry over. Note, system id, source id, version and dirty flag keep
        /// the new record's values.
        /// </summary>
        public object Clone() {
            ContactGroup newg = new ContactGroup(this.manager, this.Name);
            newg.Id = this.Id;
            newg.MemberCount = this.memberCount;
            newg.AccountName = this.AccountName;
            newg.AccountType = this.AccountType;
            return newg;
        }

        #endregion

        #region IMobileItemSync Members

        /// <summary>
        /// Returns null when GetSaveTask built nothing; the task is started only when one exists.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            IQQueryTask task = this.GetSaveTask(completed, userState);
            if (task != null)
                task.Start(this.manager.Device.Session);

            return task;
        }

        /// <summary>
        /// An id of 0 skips any request. A deletion is then accepted locally and reported to
        /// completed as a success at once, while a modification is rolled back without calling
        /// completed. Only the add path passes Save_Response, which picks up the id the phone
        /// assigns. Unchanged states return null.
        /// </summary>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState) {
            switch (this.ItemState) {
                case DataItemState.Added:
                    return this.Save(MediaAction.add, new IQResponseEventHandler(Save_Response), completed, userState);
                case DataItemState.Deleted:
                    if (this.Id == 0) {
                        this.AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Add));
                    } else
                        return this.Save(MediaAction.remove, null, completed, userState);
                    break;
                case DataItemState.Modified:
                    if (this.Id == 0)
                        this.RejectChanges();
                    else
                        return this.Save(MediaAction.update, null, completed, userState);
                    break;
            }

            return null;
        }


        /// <summary>
        /// Serializes the record for the current ItemState and wraps it in an IQ set packet. The
        /// returned task is not started here.
        /// </summary>
        private IQQueryTask Save(MediaAction action, IQResponseEventHandler response, SyncItemCompletedHandler completed, object userState) {
            ContactGroupNode item = base.Record.ToNode(base.ItemState);
            IQPacket packet = new IQPacket(IQPacketType.set, new ContactGroupQuery(action, item));
            return new DataItemIQQueryTask(this, packet, response, completed, userState);
        }

        /// <summary>
        /// Reads only the first node of the reply. If its oldid is nonzero, the group takes the new
        /// id and accepts changes: a group sent with id 12345 that comes back with id 7 becomes 7.
        /// An oldid of 0 leaves the item as it was.
        /// </summary>
        private void Save_Response(object sender, IQResponseEventArgs e) {
            if (e.State == IQResponseType.response) {
                ContactGroupResponse response = e.GetResponse<ContactGroupResponse>();
                if (response.items != null) {
                    foreach (ContactGroupNode node in response.items) {
                        if (node.oldid != 0) {
                            this.Id = node.id;
                            this.AcceptChanges();
                        }
                        break;
                    }
                }
            }
        }

        #endregion

    }
}
