/*
 * Holds the name, type and sync value of one contact account as read from an AccountNode, and
 * exposes them through IContactAccount.
 */
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class ContactAccount : IContactAccount
    {
        protected string name;
        protected string type;
        protected int sync;

        public ContactAccount(ZALRELIN.Device.Android.Protocols.Packets.ContactAccountResponse.AccountNode node)
        {
            this.name = node.name;
            this.type = node.type;
            this.sync = node.sync;
        }

        #region IContactAccount Members

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Read-only; it keeps the value taken from the node at construction.
        /// </summary>
        public int Sync
        {
            get
            {
                return sync;
            }
        }

        /// <summary>
        /// Always reports true, and assignments are ignored.
        /// </summary>
        public bool CanAddGroupOrContact
        {
            get
            {
                return true;
            }
            set
            {
                
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The fields are two strings and an int, so the member-wise copy is independent of the
        /// original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

    }
}
