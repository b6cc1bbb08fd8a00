/*
 * Response bodies for app operations: a bare exist flag, an install result with one app node and
 * an unmarket flag, numeric retCode results for uninstall and move, and the list response.
 * AppResponse.AppNode is the record for one installed app and is reused by InstallAppResponse.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class InstalledAppResponse : IQResponse
    {
        public bool exist;
    }

    public class InstallAppResponse : IQResponse
    {
        [XmlElement("installedappinfo")]
        public AppResponse.AppNode item;

        public bool unmarket;
    }

    public class UninstallAppResponse : IQResponse
    {
        /// <summary>
        /// 操作码
        /// </summary>
        public int retCode;
    }

    public class MoveAppResponse : IQResponse
    {
        /// <summary>
        /// 操作码
        /// </summary>
        public int retCode;
    }

    public class AppResponse : IQResponse
    {
        [XmlElement("installedappinfo")]
        public AppNode[] items;

        public class AppNode
        {
            public string packagename;
            public string versionname;
            public string appname;
            public int issystem;
            public string icon;
            public string sourcedir;
            public int versioncode;
            public long size;
            public long installdate;
            public long cachesize;
            public long datasize;
            public string permissions;
            public int memory;
            public int isrunning;
            public int isextstorage;
            public int iscanmove;
        }
    }
}
