/*
 * Defines the ftp start and stop queries with their reply. It also defines FileStreamQuery, which
 * turns a FileStreamMode into the FileAction sent under the filestream namespace.
 */
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// 停止传输
    /// </summary>
    public class FTPStopQuery : IQQuery
    {
        public FileAction action;
        /// <summary>
        /// Stopping uses the remove action under the ftp namespace and sends no ports.
        /// </summary>
        public FTPStopQuery() : base("ftp")
        {
            this.action = FileAction.remove;
        }
    }

    public class FTPQuery : IQQuery
    {
        public FileAction action;
        [XmlElement("ftp")]
        public FTPNode item;

        public FTPQuery(int cmdport, int dataport) : base("ftp")
        {
            this.action = FileAction.add;
            this.item = new FTPNode();
            this.item.cmdport = cmdport;
            this.item.dataport = dataport;
            // Sends the web name of this process's Encoding.Default, for example utf-8 where that
            // default is UTF-8.
            this.item.charset = Encoding.Default.WebName;
        }

        public class FTPNode
        {
            public int cmdport;
            public int dataport;
            public string charset;
        }
    }

    public class FTPResponse : IQResponse
    {
        public FTPNode ftp;

        public struct FTPNode
        {
            /// <summary>
            /// enabled is an integer flag in the reply.
            /// </summary>
            public int enabled;
        }
    }


    /// <summary>
    /// Flags, which the stream's CanRead and CanWrite test: a created file is written.
    /// </summary>
    [System.Flags]
    public enum FileStreamMode
    {
        read = 1,
        /// <summary>
        /// 6 contains the write bit 2 plus bit 4, so a bitwise test for write is true for create,
        /// while read (1) stays separate.
        /// </summary>
        create = 6,
        write = 2
    }
    public class FileStreamQuery : IQQuery
    {
        internal const string FileStreamNamespace = "filestream";
        public FileAction action;
        [DefaultValue(0)]
        public int port;
        public string path;
        [DefaultValue(0)]
        public long length;


        public FileStreamQuery(string path, FileStreamMode fileMode, int port, long length)
            : base(FileStreamNamespace)
        {
            // Matches exact values only: a combined value such as read|write (3) hits no case and
            // leaves action at its default, FileAction.del.
            switch (fileMode)
            {
                case FileStreamMode.read:
                    action = FileAction.read;
                    break;
                case FileStreamMode.create:
                    action = FileAction.create;
                    break;
                case FileStreamMode.write:
                    action = FileAction.write;
                    break;
            }

            this.path = path;
            this.port = port;
            this.length = length;
        }
    }

    public class FileStreamResponse : IQResponse
    {
    }
}
