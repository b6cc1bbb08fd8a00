/*
 * Response listing accounts as repeated "account" elements, each holding a name, a type and an
 * integer sync value.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// XML回复：联系人账号资料
    /// </summary>
    public class ContactAccountResponse : IQResponse
    {
        [XmlElement("account")]
        public AccountNode[] items;

        /// <summary>
        /// 账号对象
        /// </summary>
        public class AccountNode
        {
            public string name;
            public string type;
            public int sync;
        }
    }
}
