/*
 * Represents one named date of a contact as a change-tracked item that is read from and written to
 * TextItem packet nodes. DateRecord keeps the raw fields and the outer class exposes them. Dates
 * travel as text: they are parsed on the way in and formatted on the way out.
 */
using System;
using System.Globalization;
using System.Resources;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using static ZALRELIN.Device.Android.Protocols.Packets.ContactResponse;

namespace ZALRELIN.Device.Android {
    public class ContactDateProperty : DataItem<ContactDateProperty.DateRecord>, IContactDateProperty {
        public class DateRecord : DataRecord {
            public int id;
            public string name;
            public DateTime value;
            public bool primary;

            public DateRecord() {
                lock (idGenerator) { this.id = idGenerator.Next(); }
            }

            private static readonly Random idGenerator = new Random();

            /// <summary>
            /// Any nonzero primary value counts as true, so 2 becomes true. The date text is parsed
            /// with the invariant culture, and when parsing fails TryParse leaves value at
            /// DateTime.MinValue.
            /// </summary>
            public void FromNode(TextItem node) {
                this.id = node.id;
                this.name = node.name;
                this.primary = (node.primary != 0);
                bool r = DateTime.TryParse(node.value, CultureInfo.InvariantCulture, DateTimeStyles.None, out this.value);
            }

            /// <summary>
            /// Added marks the node Add and falls through to copy fields as Modified does. Deleted
            /// sends only the id with Remove. The date is written as yyyy-MM-dd, so the time part
            /// is dropped: 1990-05-17 14:30 goes out as "1990-05-17".
            /// </summary>
            public TextItem ToNode(DataItemState state) {
                TextItem node = new TextItem();
                node.id = this.id;
                switch (state) {
                    case DataItemState.Added:
                        node.state = DataUpdateState.Add;
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.name = this.name;
                        node.primary = this.primary ? 1 : 0;
                        node.value = this.value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;
                    case DataItemState.Deleted:
                        node.state = DataUpdateState.Remove;
                        break;
                }
                return node;
            }
        }


        public ContactDateProperty(string name, DateTime value) {
            this.Record.name = name;
            this.Record.value = value;
        }

        public ContactDateProperty(TextItem node) {
            this.Record.FromNode(node);
        }


        #region IContactDateProperty Members

        public DateTime Value {
            get { return this.Record.value; }
            set { this.Record.value = value; }
        }

        #endregion

        #region IContactInfoProperty Members

        public int Id {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public string Name {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }

        #endregion

        #region IContactPropertyBase Members

        /// <summary>
        /// Replaces the copied Record reference with the record's Clone result, so the copy does
        /// not share the original's record.
        /// </summary>
        public virtual object Clone() {
            ContactDateProperty prop = (ContactDateProperty)this.MemberwiseClone();
            prop.Record = (ContactDateProperty.DateRecord)this.Record.Clone();
            return prop;
        }

        #endregion
    }
}
