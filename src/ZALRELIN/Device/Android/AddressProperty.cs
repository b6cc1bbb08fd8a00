/*
 * Wraps one postal address of a contact as a change-tracked item and converts it to and from the
 * AddressItem packet node used in contact exchanges with the phone. AddressRecord holds the raw
 * fields. The outer class's properties read and write the base class's Record, so all of the
 * item's state lives in that record. FromNode fills the record from a received node, and ToNode
 * builds an outgoing node whose contents depend on the item state passed in.
 */
using System;
using System.Resources;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using static ZALRELIN.Device.Android.Protocols.Packets.ContactResponse;

namespace ZALRELIN.Device.Android {
    public class AddressProperty : DataItem<AddressProperty.AddressRecord>, IAddressProperty {
        public class AddressRecord : DataRecord {
            public int id;
            public string name;
            public string address;
            public string country;
            public string province;
            public string city;
            public string street;
            public string postcode;
            public string pobox;
            public string extendedData;

            /// <summary>
            /// Shared by every AddressRecord, and Random is not thread-safe, so the constructor
            /// locks on it. Next() yields a value from 0 up to Int32.MaxValue - 1.
            /// </summary>
            private static readonly Random idGenerator = new Random();

            /// <summary>
            /// Starts with a random id so a new record has a value before the phone assigns one.
            /// Records built in quick succession draw from one shared generator.
            /// </summary>
            public AddressRecord() {
                lock (idGenerator) { id = idGenerator.Next(); }
            }

            /// <summary>
            /// Copies every field from a received node, replacing the random id the constructor
            /// chose with the node's id. The node's neighborhood field lands in extendedData.
            /// </summary>
            public void FromNode(AddressItem node) {
                this.id = node.id;
                this.name = node.name;
                this.address = node.address;
                this.country = node.country;
                this.province = node.province;
                this.city = node.city;
                this.street = node.street;
                this.postcode = node.postcode;
                this.pobox = node.pobox;
                this.extendedData = node.neighborhood;
            }

            /// <summary>
            /// Builds the node to send. Added marks it Add and falls through to copy all fields the
            /// same way Modified does. Deleted sends only the id with Remove. Any other state
            /// yields a node carrying just the id, with its state left at the default.
            /// </summary>
            public AddressItem ToNode(DataItemState state) {
                AddressItem node = new AddressItem();
                node.id = this.id;
                switch (state) {
                    case DataItemState.Added:
                        node.state = DataUpdateState.Add;
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.name = this.name;
                        node.address = this.address;
                        node.country = this.country;
                        node.province = this.province;
                        node.city = this.city;
                        node.street = this.street;
                        node.postcode = this.postcode;
                        node.pobox = this.pobox;
                        node.neighborhood = this.extendedData;
                        break;
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                }
                return node;
            }
        }

        public AddressProperty(string name) {
            this.Record.name = name;
        }

        /// <summary>
        /// Fills the record from the node, so the id comes from the node rather than from the
        /// random generator.
        /// </summary>
        public AddressProperty(AddressItem node) {
            this.Record.FromNode(node);
        }


        #region ContactAddressProperty Members

        public int Id {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public string Name {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }

        public string Address {
            get { return this.Record.address; }
            set { this.Record.address = value; }
        }

        public string Country {
            get { return this.Record.country; }
            set { this.Record.country = value; }
        }

        public string Province {
            get { return this.Record.province; }
            set { this.Record.province = value; }
        }

        public string City {
            get { return this.Record.city; }
            set { this.Record.city = value; }
        }

        public string Street {
            get { return this.Record.street; }
            set { this.Record.street = value; }
        }

        public string PostalCode {
            get { return this.Record.postcode; }
            set { this.Record.postcode = value; }
        }

        public string POBox {
            get { return this.Record.pobox; }
            set { this.Record.pobox = value; }
        }

        public string ExtendedData {
            get { return this.Record.extendedData; }
            set { this.Record.extendedData = value; }
        }

        #endregion

        #region IDataItem Members

        /// <summary>
        /// MemberwiseClone copies the Record reference, so it is replaced with the record's own
        /// Clone result. Without that step the copy and the original would share one record.
        /// </summary>
        public virtual object Clone() {
            AddressProperty prop = (AddressProperty)this.MemberwiseClone();
            prop.Record = (AddressProperty.AddressRecord)this.Record.Clone();
            return prop;
        }

        #endregion
    }
}
