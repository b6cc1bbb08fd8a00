/*
 * Query body for installed-app requests under the name "installedappinfo", carrying an action and
 * either paging settings or one package node. The paged constructor sets the top-level issystem
 * flag; the package constructor adds an AppNode only when a name is given.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// 表示已经安装应用查询包
    /// </summary>
    public class AppInfoQuery : IQQuery
    {
        [XmlElement("installedappinfo")]
        public AppNode item;
        public MediaAction action;

        /// <summary>
        /// 已安装应用查询
        /// </summary>
        /// <param name="action"></param>
        /// <param name="pageSize"></param>
        /// <param name="isSystem"></param>
        public AppInfoQuery(MediaAction action, int pageSize, bool isSystem)
            : base("installedappinfo", pageSize)
        {
            this.action = action;
            issystem = isSystem;
        }

        /// <summary>
        /// 已安装应用查询
        /// </summary>
        /// <param name="action"></param>
        /// <param name="packname"></param>
        public AppInfoQuery(MediaAction action, string packname)
            : base("installedappinfo")
        {
            this.action = action;
            // With a null or empty name, item stays null, and an XML serializer writes no element
            // for a null field.
            if(!string.IsNullOrEmpty(packname))
                item = new AppNode(packname);
        }

        public class AppNode
        {
            public string packagename;
            [DefaultValue(0)]
            public int issystem;

            public AppNode(string packagename)
            {
                this.packagename = packagename;
            }
        }

        /// <summary>
        /// A serializer that honours DefaultValue writes this flag only when it is true.
        /// </summary>
        [DefaultValue(false)]
        public bool issystem;
    }
}
