/*
 * Defines the request packets for file work on the device. FileQuery holds the shared action and
 * path, and subclasses for write, cancel, rename, MD5, create and read each fix the FileAction in
 * their constructor. FileSearchQuery, CopyFileQuery, BindPortQuery and MediaThumbnailQuery build
 * their own shapes. Under XmlSerializer, public fields become elements named after them, and
 * fields left at their DefaultValue are omitted.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZALRELIN;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class FileQuery : IQQuery
    {
        /// <summary>
        /// Namespace string used by the file queries; FileSearchQuery and CopyFileQuery declare the
        /// same value again as their own constant.
        /// </summary>
        public const string NameSpaceFile = "file";

        /// <summary>
        /// 文件操作功能的类型
        /// </summary>
        public FileAction action;

        /// <summary>
        /// 操作文件的路径
        /// </summary>
        public string path;

        /// <summary>
        /// 0 不包含子节点，1 包含子节点
        /// </summary>
        [DefaultValue(0)]
        public int haschild;

        /// <summary>
        /// 查找类型 outfile 只查找图片和视频，推荐视频，infile 查找文件夹或所有文件
        /// </summary>
        [DefaultValue(FileSearchOption.none)]
        public FileSearchOption option;

        /// <summary>
        /// Single-reply constructor: sets namespace, action and path, and leaves haschild at 0.
        /// </summary>
        public FileQuery(FileAction action, string path)
            : base(NameSpaceFile)
        {
            this.ns = NameSpaceFile;
            this.action = action;
            this.path = path;
        }

        /// <summary>
        /// 获取文件列表
        /// </summary>
        /// <param name="pageSize">列表长度</param>
        /// <param name="path">要查找的路径</param>
        /// <param name="hasChild">是否包含子项</param>
        /// <param name="option">查找类型 outfile 只查找图片和视频，推荐视频，infile 查找文件夹或所有文件</param>
        public FileQuery(FileAction action, int pageSize, string path, bool hasChild, FileSearchOption option)
            : base(NameSpaceFile, pageSize)
        {
            this.action = action;
            this.path = path;
            // true becomes 1 and false becomes 0; because 0 equals the DefaultValue, a listing
            // without child items omits the haschild element.
            this.haschild = hasChild ? 1 : 0;
            // Passing FileSearchOption.none equals the DefaultValue, so no option element is
            // written.
            this.option = option;
        }
    }

    /// <summary>
    /// Search request: like FileQuery it carries action and path, plus the searchvalue text to look
    /// for.
    /// </summary>
    public class FileSearchQuery : IQQuery
    {
        public const string NameSpaceFile = "file";

        /// <summary>
        /// 文件操作功能的类型
        /// </summary>
        public FileAction action;

        /// <summary>
        /// 操作文件的路径
        /// </summary>
        public string path;

        /// <summary>
        /// 搜索值
        /// </summary>
        public string searchvalue;

        public FileSearchQuery(FileAction action, string path, string key)
            : base(NameSpaceFile)
        {
            this.ns = NameSpaceFile;
            this.action = action;
            this.path = path;
            this.searchvalue = key;
        }

        /// <summary>
        /// Paged variant used by FileRequests.RequestSearch; pageSize goes to the IQQuery base.
        /// </summary>
        public FileSearchQuery(FileAction action, int pageSize, string path, string key)
            : base(NameSpaceFile, pageSize)
        {
            this.action = action;
            this.path = path;
            this.searchvalue = key;
        }
    }
    #region Read And Write
    /// <summary>
    /// 请求发送文件
    /// </summary>
    public class SendFileQuery : FileQuery
    {
        public long length;
        /// <summary>
        /// Both length and port are the values passed to RequestSendFile, and they are written as
        /// elements beside action and path.
        /// </summary>
        public int port;
        public SendFileQuery(string path, long length, int port)
            : base(FileAction.write, path)
        {
            this.length = length;
            this.port = port;
        }
    }
    /// <summary>
    /// 请求终止发送文件
    /// </summary>
    public class CancelSendQuery : FileQuery
    {
        public TransferWay operation;
        public long length;
        public CancelSendQuery(string path, long length)
            : base(FileAction.terminate, path)
        {
            // Both cancel queries use the terminate action, so operation write here, and read in
            // CancelReceiveQuery, names which transfer to stop.
            this.operation = TransferWay.write;
            this.length = length;
        }
    }

    /// <summary>
    /// 请求终止接收文件
    /// </summary>
    public class CancelReceiveQuery : FileQuery
    {
        public TransferWay operation;
        public CancelReceiveQuery(string path)
            : base(FileAction.terminate, path)
        {
            this.operation = TransferWay.read;
        }
    }
    #endregion

    #region Operation Files
    /// <summary>
    /// 请求重命名文件
    /// </summary>
    public class RenameFileQuery : FileQuery
    {
        public string newname;
        public RenameFileQuery(string path, string newname)
            : base(FileAction.rename, path)
        {
            this.newname = newname;
        }
    }
    /// <summary>
    /// 请求复制文件
    /// </summary>
    public class CopyFileQuery : IQQuery
    {
        public const string NameSpaceFile = "file";

        /// <summary>
        /// 文件操作功能的类型
        /// </summary>
        public FileAction action;

        [XmlElement("file")]
        public FileNode file;
        /// <summary>
        /// No namespace argument goes to the base constructor; the namespace comes from assigning
        /// ns below.
        /// </summary>
        public CopyFileQuery(FileAction action, string srcPath, string destPath)
        {
            this.ns = NameSpaceFile;
            this.action = action;
            // FileNode is a struct, so file already exists as a value and its members can be set
            // without creating it first.
            this.file.srcpath = srcPath;
            this.file.destpath = destPath;
        }
        /// <summary>
        /// Serialized inside the file element as srcpath and destpath children.
        /// </summary>
        public struct FileNode
        {
            public string srcpath;
            public string destpath;
        }
    }

    /// <summary>
    /// 请求计算文件MD5值
    /// </summary>
    public class QueryFileMd5Query : FileQuery
    {
        public QueryFileMd5Query(string path)
            : base(FileAction.md5, path)
        { }
    }

    /// <summary>
    /// 请求创建文件
    /// </summary>
    public class CreateFileQuery : FileQuery
    {
        public bool isdir;
        /// <summary>
        /// Shared by RequestCreateFile and CreateDirectory; isdir true asks for a directory and
        /// false for a file.
        /// </summary>
        public CreateFileQuery(string path, bool isdir)
            : base(FileAction.create, path)
        {
            this.isdir = isdir;
        }
    }

    /// <summary>
    /// 请求接收文件
    /// </summary>
    public class ReceiveFileQuery : FileQuery
    {
        public int port;
        public ReceiveFileQuery(string path, int port)
            : base(FileAction.read, path)
        {
            this.port = port;
        }
    }
    #endregion

    #region 绑定端口/解除绑定端口
    /// <summary>
    /// XmlSerializer writes each member by its name, so renaming a member changes the action text
    /// sent on the wire; an unset FileAction field holds del, the first member.
    /// </summary>
    public enum FileAction
    {
        /// <summary>
        /// 删除
        /// </summary>
        del,
        /// <summary>
        /// 重命名
        /// </summary>
        rename,
        /// <summary>
        /// 绑定端口
        /// </summary>
        bind,
        /// <summary>
        /// 解除绑定端口
        /// </summary>
        unbind,
        /// <summary>
        /// 创建空文档
        /// </summary>
        create,
        /// <summary>
        /// 读取文档
        /// </summary>
        read,
        /// <summary>
        /// 属性变化
        /// </summary>
        propchange,
        /// <summary>
        /// 属性读取
        /// </summary>
        prop,
        /// <summary>
        /// 计算md5
        /// </summary>
        md5,
        /// <summary>
        /// 停止传输
        /// </summary>
        terminate,
        /// <summary>
        /// 文件列表
        /// </summary>
        dir,
        /// <summary>
        /// 复制
        /// </summary>
        copy,
        /// <summary>
        /// 移动
        /// </summary>
        move,
        /// <summary>
        /// 发送媒体缩略图
        /// </summary>
        thumbnail,
        /// <summary>
        /// 添加媒体文件
        /// </summary>
        add,
        /// <summary>
        /// 移除媒体文件
        /// </summary>
        remove,
        /// <summary>
        /// 写入文档
        /// </summary>
        write,
        /// <summary>
        /// 文件查询
        /// </summary>
        search,
        /// <summary>
        /// 更新文件夹的USERID
        /// </summary>
        updateid
    }

    /// <summary>
    /// Bind and unbind packet: unlike FileQuery it picks its namespace per call, filestream or
    /// file, and carries only action and port.
    /// </summary>
    public class BindPortQuery : IQQuery
    {
        public FileAction action;
        public int port;
        public BindPortQuery(int port, bool newStreamMode)
        {
            this.ns = newStreamMode ? "filestream" : "file";
            this.action = FileAction.bind;
            this.port = port;
        }

        /// <summary>
        /// Used by UnBindFilePort with FileAction.unbind; otherwise it matches the bind
        /// constructor.
        /// </summary>
        public BindPortQuery(int port, FileAction action, bool newStreamMode)
        {
            this.ns = newStreamMode ? "filestream" : "file";
            this.action = action;
            this.port = port;
        }
    }

    public class BindPortResponse : IQResponse
    {
        /// <summary>
        /// Holds the port value read from the device's reply to a bind.
        /// </summary>
        public int port;
        public BindPortResponse()
        { }
    }
    #endregion

    #region Thumbnail
    public class MediaThumbnailQuery : FileStreamQuery
    {
        public int mediaid;
        public ThumbnailType mediatype;
        public int width;
        public int height;

        /// <summary>
        /// Goes through FileStreamQuery in read mode with length 0, so the namespace is filestream
        /// and length is omitted as its default.
        /// </summary>
        public MediaThumbnailQuery(int mediaId, string path, int port, ThumbnailType mediaType, int width, int height)
            : base(path, FileStreamMode.read, port, 0)
        {
            // Overwrites the read action set by the base constructor, so the packet goes out with
            // the thumbnail action.
            this.action = FileAction.thumbnail;
            this.mediaid = mediaId;
            this.mediatype = mediaType;
            this.width = width;
            this.height = height;
        }
    }
    #endregion
}
