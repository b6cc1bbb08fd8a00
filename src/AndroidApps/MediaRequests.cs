/*
 * Wraps media-library requests to the device. Listing images, audio or video sends a bare IQQuery
 * whose namespace names the media kind, together with a page size and page callbacks. Playlists,
 * saves and media scans are sent without paging. Results come back as IAsyncTask, except for the
 * thumbnail call, which forwards to FileRequests and keeps its IIQAsyncResult.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
    internal static class MediaRequests
    {

        #region Media Scaner
        /// <summary>
        /// 通知手机更新多媒体数据库
        /// </summary>
        public static IAsyncTask MediaScanner(Session session, string path, IQResponseEventHandler callback, object userState)
        {
            // The scan request goes out as get and carries only the path inside a mediascanner
            // element.
            return session.SendIQPacket(IQPacketType.get, new MediaScanerQuery(path), callback, userState);
        }
        #endregion

        #region Listed Images
        /// <summary>
        /// 请求图片
        /// </summary>
        public static IAsyncTask LoadImages(Session session, int pageSize, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // The query carries only the namespace image and the page size; the same shape with
            // audio or video drives LoadMusics and LoadMovies.
            return session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("image", pageSize)), callback, pageCompleted, completed, userState);
        }

        /// <summary>
        /// 修改图片数据
        /// </summary>
        public static IAsyncTask SaveMedias(Session session, IQQuery query, IQResponseEventHandler callback, object userState)
        {
            // Sends whatever query the caller built as a set packet, such as an ImageQuery,
            // VideoQuery or AudioQuery with its action.
            return session.SendIQPacket(IQPacketType.set, query, callback, userState);
        }
        #endregion

        #region Listed Musics
        public static IAsyncTask LoadMusics(Session session, int pageSize, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("audio", pageSize)), callback, pageCompleted, completed, userState);
        }
        #endregion

        #region Listed Movies
        public static IAsyncTask LoadMovies(Session session, int pageSize, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            return session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("video", pageSize)), callback, pageCompleted, completed, userState);
        }
        #endregion

        #region Playlist操作
        /// <summary>
        /// 读取手机播放列表
        /// </summary>
        public static IAsyncTask LoadPlaylists(Session session, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
        {
            // Unlike the other listings, this request passes no page size and no page callback.
            return session.SendIQPacket(IQPacketType.get, new IQQuery("playlist"), callback, completed, userState);
        }
        #endregion

        public static IIQAsyncResult RequestReceiveFileThumbnail(Session cmdSession, int mediaId, string filePath, ThumbnailType thumbType, int width, int height, int port, IQResponseEventHandler handler, object userState)
        {
            return FileRequests.RequestReceiveFileThumbnail(cmdSession, mediaId, filePath, thumbType, width, height, port, handler, userState);
        }
    }
}
