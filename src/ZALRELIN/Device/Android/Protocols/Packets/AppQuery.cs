/*
 * Install request body: an action plus one "installedappinfo" node holding a source path and a
 * location.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class AppQuery : IQQuery
    {
        [XmlElement("installedappinfo")]
        public AppNode item;
        public MediaAction action;

        public AppQuery(MediaAction action, string packagePath, AppInstallMedia location)
            : base("installedappinfo")
        {
            this.action = action;
            // AppNode is a struct, so item already exists and its fields can be set without
            // constructing it first.
            item.sourcedir = packagePath;
            item.location = (int)location;
        }

        public struct AppNode
        {
            public string sourcedir;
            /// <summary>
            /// A location of 0 is not written; only other AppInstallMedia values reach the
            /// packet.
            /// </summary>
            [DefaultValue(0)]
            public int location;
        }
    }
}
