/*
 * Turns each file operation on the device into one IQ request: every method builds a single query
 * packet, sends it through the caller's command Session with SendIQPacket, and returns the async
 * result, passing the handler and any callbacks straight through. Reads go out as get: receive,
 * properties, MD5, directory listing, search and thumbnail. Every change or cancel goes out as
 * set. GetFiles and RequestSearch wrap the query in an IQPacket themselves and also pass page and
 * completion callbacks, so their results can be delivered in pages.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
    static class FileRequests
    {
        /// <summary>
        /// 请求创建文件或目录:create
        /// </summary>
        public static IIQAsyncResult RequestCreateFile(Session cmdSession, string filePath, bool isdir, IQResponseEventHandler handler)
        {
            return cmdSession.SendIQPacket(IQPacketType.set, new CreateFileQuery(filePath, isdir), handler);
        }

        /// <summary>
        /// 请求发送文件:write
        /// </summary>
        public static IIQAsyncResult RequestSendFile(Session cmdSession, string filePath, long length, int port, IQResponseEventHandler handler)
        {
            // The length and port travel inside the write query; this method only sends the
            // request and does not move any file data.
            return cmdSession.SendIQPacket(IQPacketType.set, new SendFileQuery(filePath, length, port), handler);
        }

        /// <summary>
        /// 请求终止发送文件:terminate:write
        /// </summary>
        public static IIQAsyncResult CancelSendFile(Session cmdSession, string filePath, IQResponseEventHandler handler)
        {
            // CancelSendQuery marks the terminate action with operation write, and the length is
            // always 0 from this call.
            return cmdSession.SendIQPacket(IQPacketType.set, new CancelSendQuery(filePath, 0), handler);
        }

        /// <summary>
        /// 请求接收文件:read
        /// </summary>
        public static IIQAsyncResult RequestReceiveFile(Session cmdSession, string filePath, int port, IQResponseEventHandler handler)
        {
            return cmdSession.SendIQPacket(IQPacketType.get, new ReceiveFileQuery(filePath, port), handler);
        }

        /// <summary>
        /// 请求终止接收文件:terminate:read
        /// </summary>
        public static IIQAsyncResult CancelReceiveFile(Session cmdSession, string filePath, IQResponseEventHandler handler)
        {
            // Uses the same terminate action as CancelSendFile, but the query marks operation read
            // and carries no length field.
            return cmdSession.SendIQPacket(IQPacketType.set, new CancelReceiveQuery(filePath), handler);
        }

        /// <summary>
        /// 绑定端口
        /// </summary>
        public static IIQAsyncResult BindFilePort(Session cmdSession, int port, bool newStreamMode, IQResponseEventHandler handler)
        {
            // newStreamMode selects the query namespace: true sends it under filestream, false
            // under file; the action is bind.
            return cmdSession.SendIQPacket(IQPacketType.set, new BindPortQuery(port, newStreamMode), handler);
        }

        /// <summary>
        /// 解除绑定端口
        /// </summary>
        public static IIQAsyncResult UnBindFilePort(Session cmdSession, int port, bool newStreamMode, IQResponseEventHandler handler)
        {
            // Builds the same packet as BindFilePort but with the unbind action, so the namespace
            // follows the same newStreamMode rule.
            return cmdSession.SendIQPacket(IQPacketType.set, new BindPortQuery(port, FileAction.unbind, newStreamMode), handler);
        }

        /// <summary>
        /// 删除文件或目录:del
        /// </summary>
        public static IIQAsyncResult DeleteFile(Session cmdSession, string path, IQResponseEventHandler handler)
        {
            return cmdSession.SendIQPacket(IQPacketType.set, new FileQuery(FileAction.del, path), handler);
        }

        /// <summary>
        /// 重命名文件或目录:rename
        /// </summary>
        public static IIQAsyncResult RenameFile(Session cmdSession, string path, string newname, IQResponseEventHandler handler)
        {
            return cmdSession.SendIQPacket(IQPacketType.set, new RenameFileQuery(path, newname), handler);
        }

        /// <summary>
        /// 读取文件属性:prop
        /// </summary>
        public static IIQAsyncResult GetFileInfo(Session cmdSession, string path, IQResponseEventHandler handler)
        {
            return cmdSession.SendIQPacket(IQPacketType.get, new FileQuery(FileAction.prop, path), handler);
        }

        /// <summary>
        /// 计算文件MD5值:MD5
        /// </summary>
        public static IIQAsyncResult GetFileMd5(Session cmdSession, string path, IQResponseEventHandler handler)
        {
            return cmdSession.SendIQPacket(IQPacketType.get, new QueryFileMd5Query(path), handler);
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        public static IIQAsyncResult CreateDirectory(Session cmdSession, string path, IQResponseEventHandler handler, SyncCompletedHandler complted, object userState)
        {
            // Equivalent to RequestCreateFile with isdir true, but uses the SendIQPacket overload
            // that also takes a completion callback and a user state object.
            return cmdSession.SendIQPacket(IQPacketType.set, new CreateFileQuery(path, true), handler, complted, userState);
        }
        /// <summary>
        /// 读取目录:dir
        /// </summary>
        public static IIQAsyncResult GetFiles(Session cmdSession, int pageSize, string path, FileSearchOption option, bool hasChild, IQResponseEventHandler handler, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // hasChild becomes haschild 1 or 0, and pageSize goes to the IQQuery base;
            // pageCompleted is handed to SendIQPacket alongside completed for paged replies.
            return cmdSession.SendIQPacket(new IQPacket(IQPacketType.get, new FileQuery(FileAction.dir, pageSize, path, hasChild, option)), handler, pageCompleted, completed, userState);
        }

        /// <summary>
        /// 获取媒体缩略图
        /// </summary>
        public static IIQAsyncResult RequestReceiveFileThumbnail(Session cmdSession, int mediaId, string filePath, ThumbnailType thumbType, int width, int height, int port, IQResponseEventHandler completed, object userState)
        {
            // Builds a filestream-namespace query whose action is thumbnail; the handler parameter
            // is named completed here, and no separate completion callback is passed.
            return cmdSession.SendIQPacket(IQPacketType.get, new MediaThumbnailQuery(mediaId, filePath, port, thumbType, width, height), completed, userState);
        }


        public static IIQAsyncResult RequestSearch(Session cmdSession, int pageSize, string path, string key, IQResponseEventHandler handle, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // Uses the paged FileSearchQuery constructor; key is sent as the searchvalue field
            // under the file namespace.
            return cmdSession.SendIQPacket(new IQPacket(IQPacketType.get, new FileSearchQuery(FileAction.search, pageSize, path, key)), handle, pageCompleted, completed, userState);
        }

        public static IIQAsyncResult UpdateDirectoryUserID(Session cmdSession, string path, IQResponseEventHandler handler)
        {
            // Sends a plain FileQuery with the updateid action and only the path.
            return cmdSession.SendIQPacket(IQPacketType.set, new FileQuery(FileAction.updateid, path), handler);
        }
    }

}
