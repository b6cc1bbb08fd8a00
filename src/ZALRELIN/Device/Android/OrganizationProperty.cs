/*
 * Wraps one organization entry of a contact (company, department, job, title, symbol, phonetic
 * name and office location) as a change-tracked item converted to and from OrganizationItem packet
 * nodes. The outer properties read and write the base class's Record, which alone holds the item's
 * state. Two fields have other names on the wire: job is the node's jobdescription, and
 * pronunciation is its phoneticname, exposed as CompanyPronunciation.
 */
using System;
using System.Resources;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using static ZALRELIN.Device.Android.Protocols.Packets.ContactResponse;

namespace ZALRELIN.Device.Android {
    public class OrganizationProperty : DataItem<OrganizationProperty.OrganizationRecord>, IOrganizationProperty {
        public class OrganizationRecord : DataRecord {
            public int id;
            public string name;
            public string company;
            public string department;
            public string job;
            public string title;
            public string symbol;
            public string pronunciation;
            public string officelocation;

            /// <summary>
            /// Placeholder random id until the phone returns its own, drawn from one shared
            /// generator.
            /// </summary>
            public OrganizationRecord() {
                lock (idGenerator) { this.id = idGenerator.Next(); }
            }

            /// <summary>
            /// Shared by all records of this type, and Random is not thread-safe, hence the lock in
            /// the constructor.
            /// </summary>
            private static readonly Random idGenerator = new Random();

            /// <summary>
            /// Overwrites every field with the node's values, including the random id set by the
            /// constructor.
            /// </summary>
            public void FromNode(OrganizationItem node) {
                this.id = node.id;
                this.name = node.name;
                this.company = node.company;
                this.department = node.department;
                this.job = node.jobdescription;
                this.title = node.title;
                this.symbol = node.symbol;
                this.pronunciation = node.phoneticname;
                this.officelocation = node.officelocation;
            }

            /// <summary>
            /// Added marks the node Add and falls through to copy all fields as Modified does.
            /// Deleted sends just the id with Remove. For any other state the node carries only the
            /// id.
            /// </summary>
            public OrganizationItem ToNode(DataItemState state) {
                OrganizationItem node = new OrganizationItem();
                node.id = this.id;
                switch (state) {
                    case DataItemState.Added:
                        node.state = DataUpdateState.Add;
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.name = this.name;
                        node.company = this.company;
                        node.department = this.department;
                        node.jobdescription = this.job;
                        node.title = this.title;
                        node.symbol = this.symbol;
                        node.phoneticname = this.pronunciation;
                        node.officelocation = this.officelocation;
                        break;
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                }
                return node;
            }
        }


        /// <summary>
        /// Department, job, symbol, pronunciation and office location stay null until set, and the
        /// id is the random one from the record's constructor.
        /// </summary>
        public OrganizationProperty(string name, string company, string title) {
            this.Record.name = name;
            this.Record.company = company;
            this.Record.title = title;
        }

        /// <summary>
        /// Used for entries received as nodes; the id comes from the node.
        /// </summary>
        public OrganizationProperty(OrganizationItem node) {
            this.Record.FromNode(node);
        }

        #region ContactOrganizationProperty Members

        public int Id {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public string Name {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }

        public string Department {
            get { return this.Record.department; }
            set { this.Record.department = value; }
        }

        public string Company {
            get { return this.Record.company; }
            set { this.Record.company = value; }
        }

        public string Job {
            get { return this.Record.job; }
            set { this.Record.job = value; }
        }

        public string Title {
            get { return this.Record.title; }
            set { this.Record.title = value; }
        }

        public string Symbol {
            get { return this.Record.symbol; }
            set { this.Record.symbol = value; }
        }

        /// <summary>
        /// Backed by the record's pronunciation field, which is sent as the node's phoneticname.
        /// </summary>
        public string CompanyPronunciation {
            get { return this.Record.pronunciation; }
            set { this.Record.pronunciation = value; }
        }

        public string OfficeLocation {
            get { return this.Record.officelocation; }
            set { this.Record.officelocation = value; }
        }

        #endregion

        #region IDataItem Members

        /// <summary>
        /// The member-wise copy would share the Record reference, so it is swapped for the record's
        /// Clone result.
        /// </summary>
        public virtual object Clone() {
            OrganizationProperty prop = (OrganizationProperty)this.MemberwiseClone();
            prop.Record = (OrganizationProperty.OrganizationRecord)this.Record.Clone();
            return prop;
        }

        #endregion
    }
}
