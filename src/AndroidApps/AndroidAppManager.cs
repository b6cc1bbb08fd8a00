/*
 * Keeps the installed-app list of an Android device in step with the device over its session.
 * Queries and the clear-all request go out as IQ packets. Package add and remove messages pushed
 * by the device arrive through handlers that the constructor registers on the session's packet
 * dispatcher. Those handlers only look up matching entries in the shared AppItemList by package
 * name and raise install or uninstall completion on them; they do not add or remove entries. The
 * blocking unmarket-install query keeps its in-flight task in a volatile field so
 * CancelPendingTask can abort it from another thread.
 */
using System;

using System.Xml;

using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
    [AssemblyInfo("2015.02")]

    class AndroidAppManager : IAppManager, IMobileClearAll, IMediaCapacitability
    {
        private readonly AndroidDevice _device = null;
        private readonly AppItemList _mAppList = null;
        IAppItemList IAppManager.Applications => _mAppList;

        // 是否允许未知来源安装程序
        public bool IsAllowUnMarketInstall
        {
            // Blocks the caller until the device answers or the 20000 wait runs out, and cancels
            // the task if it ran out; result stays false on timeout, cancellation or any
            // non-response state.
            get
            {
                bool result = false;
                IAsyncTask task = Session.SendIQPacket(new IQPacket(
                      IQPacketType.get,
                      new MediaIQQuery("installedappinfo", MediaAction.prop)), (e, i) =>
                      {
                          if (i.State == IQResponseType.response)
                          {
                              InstallAppResponse resp = i.GetResponse<InstallAppResponse>();
                              result = resp.unmarket;
                          }
                          // The callback clears the shared field itself, so CancelPendingTask
                          // finds nothing to cancel once the answer is in.
                          _task = null;
                      }, this);

                _task = task;
                if (task != null)
                {
                    if (!task.WaitDone(20000))
                        task.Cancel();
                }
                _task = null;

                return result;
            }
        }

        public AppItemList AppItems { get { return _mAppList; } }

        public AndroidDevice Device { get { return _device; } }
        public Session Session { get { return _device.Session; } }
        public MobileSyncSupports MediaSyncSupports { get { return MobileSyncSupports.Read | MobileSyncSupports.Write; } }

        private static string[] s_szExtensions = { "apk" };

        public string[] SupportFileExtensions { get { return s_szExtensions; } }

        public IEncodeParams EncodeParams => null;

        public AndroidAppManager(AndroidDevice device)
        {
            _device = device;
            _mAppList = new AppItemList(this);

            // Each XPath selects a msg whose body carries the given ns attribute, so each handler
            // only sees its own kind of package notification.
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='packageadd']", this.OnAppListAdded);
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='packageremove']", this.OnAppListRemoved);
        }

        public void CancelPendingTask()
        {
            // The volatile field is read once into a local, so a callback nulling it between the
            // check and Cancel cannot cause a null dereference.
            IAsyncTask task = _task;
            if (task != null)
            {
                _task = null;
                task.Cancel();
            }
        }
        private volatile IAsyncTask _task = null;

        private void OnAppListAdded(object sender, XmlElement e)
        {
            // Notifications that arrive while the device has no connection mode are ignored.
            if (_device.ConnectionMode != DeviceConnectionMode.None)
            {
                if (e == null)
                    return;

                MsgResponsePacket p = new MsgResponsePacket(e, typeof(AppPackageAddMsgBody));
                AppPackageAddMsgBody body = p.Body as AppPackageAddMsgBody;
                if (body != null && body.item != null)
                {
                    string sPackageName = body.item.name;

                    // 有可能 OnAppListRemoved 和多台设备都在发送这个消息，需要查找一下才发送相应的事件
                    for (int i = _mAppList.Count - 1; i >= 0; i--)
                    {
                        AndroidAppItem item = _mAppList[i] as AndroidAppItem;
                        if (string.Compare(item.PackageName, sPackageName, StringComparison.CurrentCultureIgnoreCase) == 0)
                            item.RaiseInstallCompleted(EventArgs.Empty);
                    }
                }
            }
        }

        private void OnAppListRemoved(object sender, XmlElement e)
        {
            if (_device.ConnectionMode != DeviceConnectionMode.None)
            {
                if (e == null)
                    return;

                MsgResponsePacket p = new MsgResponsePacket(e, typeof(AppPackageRemoveMsgBody));
                AppPackageRemoveMsgBody body = p.Body as AppPackageRemoveMsgBody;
                if (body != null && body.item != null)
                {
                    string sPackageName = body.item.name;

                    // 有可能 OnAppListAdded 和多台设备都在发送这个消息，需要查找一下才发送相应的事件
                    for (int i = _mAppList.Count - 1; i >= 0; i--)
                    {
                        AndroidAppItem item = _mAppList[i] as AndroidAppItem;
                        if (item != null)
                        {
                            if (string.Compare(item.PackageName, sPackageName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                item.RaiseUninstallCompleted(EventArgs.Empty);
                        }
                    }
                }
            }
        }

        internal void Reset()
        {
            _mAppList.Reset();
        }

        /// <summary>
        /// Sends a set/remove query for installedappinfo; completed and userState are handed to
        /// SendIQPacket along with the internal callback.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, Object userState)
        {
            IAsyncTask task = Session.SendIQPacket(new IQPacket(IQPacketType.set,
                  new MediaIQQuery("installedappinfo", MediaAction.remove)), this.Session_SendCompletedCallback, completed, userState);

            return task;
        }

        private void Session_SendCompletedCallback(object sender, IQResponseEventArgs e)
        {
            // The local list is emptied only after a successful device response, so a failed clear
            // leaves the entries in place.
            if (e.State == IQResponseType.response)
                _mAppList.ListClear();
        }
    }
}
