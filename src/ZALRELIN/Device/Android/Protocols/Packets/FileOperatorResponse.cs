/*
 * XML shapes of the device's replies to file requests, plus the option enum used by listing
 * queries. List and search replies read every file element into an array, while the property reply
 * reads a single one.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// none is the DefaultValue of FileQuery.option, so choosing it leaves the option element out
    /// of the request.
    /// </summary>
    public enum FileSearchOption
    {
        /// <summary>
        /// 只搜索图片和视频
        /// </summary>
        outfile,
        /// <summary>
        /// 搜索文件、文件夹、图片、视频
        /// </summary>
        infile,
        /// <summary>
        /// 不搜索
        /// </summary>
        none,
        /// <summary>
        /// Listing a folder: files only, folders only, or both.
        /// </summary>
        file,
        dir,
        all
    }

    public class FilePropResponse : IQResponse
    {
        [XmlElement("file")]
        public FilePropNode item;


        public class FilePropNode
        {
            public string name;
            public string path;
            public bool canread;
            public bool canwrite;
            public long length;
            public long addtime;
            public long lastmodified;
            public bool isexists;
            public bool isdir;
            public string shortcutpath;
        }
    }

    public class ReceiveFileResponse : IQResponse
    {
        public long length;
        public int port;
    }

    public class FileMd5Response : IQResponse
    {
        /// <summary>
        /// Maps the MD5 element, whose name XmlSerializer matches case-sensitively.
        /// </summary>
        public string MD5;
    }

    public class CancelReveiveFileResponse : IQResponse
    {
        public long length;
    }

    public class CancelSendFileResponse : IQResponse
    {
    }

    public class FileResponse : IQResponse
    {
        [XmlElement("file")]
        public FileNode[] items;
        /// <summary>
        /// Entries carry a name rather than a path, unlike the search result entries.
        /// </summary>
        public struct FileNode
        {
            public string name;
            public long length;
            public long addtime;
            public long lastmodified;
            public bool isdir;
            public bool canread;
            public bool canwrite;
            public bool isexists;
            public bool haschild;
            public string shortcutpath;
        }
    }

    /// <summary>
    /// Search results carry only the path and whether the entry is a directory.
    /// </summary>
    public class FileSearchResponse : IQResponse
    {
        [XmlElement("file")]
        public SearchFileNode[] items;
        public struct SearchFileNode
        {
            public bool isdir;
            public string path;

        }
    }
}
