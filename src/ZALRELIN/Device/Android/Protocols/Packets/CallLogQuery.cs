/*
 * Two request bodies: a "calllog" query carrying an action and one CallLogNode, and a "call" query
 * carrying only an action.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class CalllogQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("calllog")]
        public CallLogNode item;

        public CalllogQuery(MediaAction action, CallLogNode node)
            : base("calllog")
        {
            this.action = action;
            item = node;
        }
    }

    public class CallQuery : IQQuery
    {
        public MediaAction action;

        public CallQuery(MediaAction action)
            : base("call")
        {
            this.action = action;
        }
    }
}
