/*
 * Represents one Android phone reached either over USB, through adb and a daemon app on the phone,
 * or over WiFi by address. It owns a session manager, a daemon manager and a set of feature
 * managers that are created on first use and each receive this device. Connect moves the status
 * from Connecting to Online, or to Offline or Auth on failure, and reports ConnectionStep values
 * through ConnectStepChanged. The nested AsyncConnectTask turns those steps into progress when
 * BeginConnect runs the connection in the background. Cancellation is the shared
 * connectionCancelled flag, which CancelConnect sets and the USB and WiFi loops check between each
 * blocking step. Session heartbeats drive restore-mode checks, session disconnects move the device
 * offline, and Dispose resets every manager created so far before disposing the session.
 */
using System;

using System.Diagnostics;
using System.Threading;

using ZALRELIN.Common;
//
using System.Drawing;
using System.Drawing.Imaging;
//
using ZALRELIN.Device;
using AndroidApps;


namespace ZALRELIN.Device.Android
{
	internal class AndroidDevice : IMobileDevice, IDisposable, ICancelTaskMgr
	{
		/// <summary>
		/// Set to true only in CancelConnect, and only while Connecting. Connect clears it at its
		/// start and again at its end, and IsCancelled exposes it to tasks that use this device as
		/// their cancel manager.
		/// </summary>
		internal bool connectionCancelled;
		/// <summary>
		/// Connect sets it to Connecting and the connect paths set Online. Failure, cancel and
		/// disconnect set Offline, and an authorization demand from adb sets Auth.
		/// </summary>
		private DeviceConnectionStatus m_Status;

		private DeviceConnectionMode m_ConnectionMode;
		private AndroidDeviceInfo m_DeviceInfo;

		private DeviceSessionManager m_Session;
		private DaemonManager2 m_DaemonManager;
        /// <summary>
        /// Stays null for devices built from DeviceBaseInfo alone, so Address returns null in USB
        /// mode.
        /// </summary>
        private string m_WiFiAddress;
		private AndroidFileManager m_FileManager;
		private AndroidAppManager m_AppManager;
		private ContactManager2 m_ContactManager;
		private AndroidSmsManager m_SmsManager;
		private AndroidPhotoSync m_PhotoManager;
		private AndroidMusicManager m_MusicManager;
		private VideoManager m_VideoManager;
		private CalendarManager m_CalendarManager;
		private AndroidCallManager  m_CallManager;
		private AndroidStorageSync m_StorageInfos;
		private AndroidStatistics m_Statistics;

		/// <summary>
		/// Changed only by EnterRestoreMode and LeaveRestoreMode.
		/// </summary>
		private bool m_IsRestoreMode;

        private AndroidFtpManager m_FtpManager;

		/// <summary>
		/// Every other constructor chains here, so each instance has a session manager, a daemon
		/// manager and statistics, and the session event handlers are in place before any connect
		/// attempt.
		/// </summary>
		public AndroidDevice()
		{
			m_Session = new DeviceSessionManager(this);
			m_Session.CommandSession.HeartCheck += OnSessionHeartCheck;
			m_Session.CommandSession.BeginSession += OnSession;
            m_Session.CommandSession.DisConnected += OnDeviceDisconnected;
			m_DaemonManager =  new DaemonManager2(this);
			m_Statistics = new AndroidStatistics(this);
		}

		/// <summary>
		/// 初始化 AndroidDevice类 的新实例。
		/// </summary>
		/// <param name="info">设备节点信息.</param>
		public AndroidDevice(DeviceBaseInfo info)
			:this()
		{
			// USB mode leaves m_WiFiAddress null. Connect then takes the adb path, which
			// identifies the phone by m_DeviceInfo.PSN.
			m_ConnectionMode = DeviceConnectionMode.USB;
			m_DeviceInfo = new AndroidDeviceInfo(this, info);
		}

		/// <summary>
		/// In WiFi mode the IMEI is stored as both IMEI and SerialNumber. A non-empty IMEI is also
		/// what Equals compares first.
		/// </summary>
		public AndroidDevice(DeviceBaseInfo info, string ipAddress, string IMEI)
			:this()
		{
            m_WiFiAddress = ipAddress;
			m_ConnectionMode = DeviceConnectionMode.WiFi;
			m_DeviceInfo = new AndroidDeviceInfo(this, info, IMEI);
            m_DeviceInfo.WiFiAddress = ipAddress;
			m_DeviceInfo.IMEI = IMEI;
			m_DeviceInfo.SerialNumber = IMEI;
		}
        /// <summary>
        /// Builds a WiFi device from descriptive fields alone, without a DeviceBaseInfo node.
        /// </summary>
        public AndroidDevice(string ipAddress, string manufacturer, string model, string IMEI, A.DevicePlatform platform)
            : this()
        {
            m_WiFiAddress = ipAddress;
            m_ConnectionMode = DeviceConnectionMode.WiFi;
            m_DeviceInfo = new AndroidDeviceInfo(this, ipAddress, manufacturer, model, IMEI, platform);
        }


		IDeviceInfo IMobileDevice.DeviceInfo
		{
            get { return m_DeviceInfo; }
        }

		IDaemonManager IMobileDevice.DaemonManager
		{
			get { return m_DaemonManager; }
		}

		IStorageSpaceInfos IMobileDevice.StorageInfos
		{
			get { return this.StorageInfos; }
		}

		IFileManager IMobileDevice.FileManager
		{
			get { return this.FileManager; }
		}

		IContactManager IMobileDevice.ContactManager
		{
			get { return this.ContactManager; }
		}

		/// <summary>
		/// Reading this creates StorageInfos if it does not exist yet. It is true only when a card
		/// entry exists and reports a Total greater than zero.
		/// </summary>
		public bool IsSDCardExists
		{
			get
			{
				bool isExists = false;
				if (StorageInfos.Card != null)
				{
					isExists = StorageInfos.Card.Total > 0;
				}
				return isExists;
			}
		}

		/// <summary>
		/// 是否进入恢复模式
		/// </summary>
		public bool IsRestoreMode
		{
			get { return m_IsRestoreMode; }
		}

		/// <summary>
		/// 连接状态
		/// </summary>
		public bool IsOnline
		{
			get { return this.Status == DeviceConnectionStatus.Online; }
        }

		/// <summary>
		/// 当前设备状态
		/// </summary>
		public DeviceConnectionStatus Status
		{
			get
			{
				return m_Status;
			}
		}

		/// <summary>
		/// 连接是否已经被取消
		/// </summary>
		public bool IsConnectionCancelled
		{
			get { return connectionCancelled; }
		}

		/// <summary>
		/// 连接模式
		/// </summary>
		public DeviceConnectionMode ConnectionMode
		{
			get { return this.m_ConnectionMode; }
		}

        public string Address
        {
            get { return m_WiFiAddress; }
        }
        public int Port
        {
            get { return m_Session.LocalPort; }
        }

		/// <summary>
		/// 手机详细信息
		/// </summary>
		public AndroidDeviceInfo DeviceInfo
		{
			get { return m_DeviceInfo; }
		}

        internal DaemonManager2 Daemon
        {
            get { return m_DaemonManager; }
        }        
        
        /// <summary>
        /// All nine base capabilities are always present, and Media is added only in USB mode.
        /// </summary>
        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                DeviceCapacitabilities capacitabilities = DeviceCapacitabilities.AppManagable | DeviceCapacitabilities.Calender | DeviceCapacitabilities.Contact | DeviceCapacitabilities.Music | DeviceCapacitabilities.Photo | DeviceCapacitabilities.Sms | DeviceCapacitabilities.Memory | DeviceCapacitabilities.FileManagable | DeviceCapacitabilities.Video;
                if (m_ConnectionMode == DeviceConnectionMode.USB)
                {
                    capacitabilities |= DeviceCapacitabilities.Media;
                }
                return capacitabilities;
            }
        }

		public ZALRELIN.Device.Android.Protocols.Session Session
		{
			get
			{
				return m_Session.CommandSession;
			}
		}

		internal ZALRELIN.Device.Android.Protocols.FileTransferSession FileTransfer
		{
			get
			{
				// Each read goes to the session manager's NewFileTransferSession property.
				// RemoveTransferSession hands a session back to the same manager.
				return m_Session.NewFileTransferSession;
			}
		}

		internal ZALRELIN.Device.Android.Protocols.TransferCoordinator Transfers
		{
			get
			{
				return m_Session.Coordinator;
			}
		}

		/// <summary>
		/// Reports the daemon manager's IsNewProtocol flag and does not check the connection
		/// itself.
		/// </summary>
		internal bool IsDaemonReady
		{
			get 
			{ 
				return m_DaemonManager.IsNewProtocol; 
			}
		}

		/// <summary>
		/// 获取AndroidStorageSync实例。
		/// </summary>
		public AndroidStorageSync StorageInfos
		{
			// Created on first read and then kept. Dispose only resets it and does not clear the
			// field, so later reads return the same instance. The other manager properties below
			// follow the same pattern.
			get
			{
				if (m_StorageInfos == null)
				{
					m_StorageInfos = new AndroidStorageSync(this);
				}
				return m_StorageInfos;
			}
		}

		/// <summary>
		/// 获取&gt;IDataStatistics实例。
		/// </summary>
		public IDataStatistics Statistics
		{
			get 
			{
				if (m_Statistics == null) 
				{
					m_Statistics = new AndroidStatistics(this);
				}
				return m_Statistics; 
			}
		}
		/// <summary>
		/// 获取&gt;IDeviceSettings实例。
		/// </summary>
		public IDeviceSettings Settings
		{
			// No settings object exists for this device type, so callers always get null.
			get { return null; }
		}

        /// <summary>
        /// 获取&gt;AndroidFileManager实例。
        /// </summary>
		public AndroidFileManager FileManager
		{
			get 
			{
				if (m_FileManager == null) 
				{
					m_FileManager = new AndroidFileManager(this);
				} 
				return m_FileManager;
			}
		}

        /// <summary>
        /// 获取&gt;AndroidAppManager实例。
        /// </summary>
        public IAppManager AppManager
		{
			get
			{
				if (m_AppManager == null)
				{
					m_AppManager = new AndroidAppManager(this);
				}
				return m_AppManager;
			}
		}

		/// <summary>
		/// 获取ContactManager2实例。
		/// </summary>
		public ContactManager2 ContactManager
		{
			get
			{
				if (m_ContactManager == null)
				{
					m_ContactManager = new ContactManager2(this);
				}
				return m_ContactManager;
			}
		}

		/// <summary>
		/// 获取&gt;AndroidSmsManager实例。
		/// </summary>
		public ISmsManager SmsManager
		{
			get
			{
				if (m_SmsManager == null)
				{
					m_SmsManager = new AndroidSmsManager(this);
				}
				return m_SmsManager;
			}
		}

		/// <summary>
		/// 获取AndroidPhotoSync实例。
		/// </summary>
		public IPhotoManager PhotoManager
		{
			get 
			{
				if (m_PhotoManager == null)
				{
					m_PhotoManager = new AndroidPhotoSync(this);
				}
				return m_PhotoManager; 
			}
		}

		/// <summary>
		/// 获取&gt;AndroidMusicManager实例。
		/// </summary>
		public IMusicManager MusicManager
		{
			get 
			{
				if (m_MusicManager == null)
				{
					m_MusicManager = new AndroidMusicManager(this);
				}
				return m_MusicManager; 
			}
		}

		/// <summary>
		/// 获取VideoManager实例。
		/// </summary>
		public IVideoManager VideoManager
		{
			get
			{
				if (m_VideoManager == null)
				{
					m_VideoManager = new AndroidApps.VideoManager(this);
				}
				return m_VideoManager;
			}
		}

		/// <summary>
		/// No media library manager is provided, so this always returns null.
		/// </summary>
		public IMediaLibManager MediaManager
		{
			get{ return null;}
		}

		/// <summary>
		/// 获取CalendarManager实例。
		/// </summary>
		public ICalendarManager CalendarManager
		{
			get 
			{
				if (m_CalendarManager == null)
				{
					m_CalendarManager = new AndroidApps.CalendarManager(this);
				}
				return m_CalendarManager; 
			}
		}

		/// <summary>
		/// 获取&gt;AndroidCallManager实例。
		/// </summary>
		public ICallManager CallManager
		{
			get
			{
				if (m_CallManager == null)
				{
					m_CallManager = new AndroidCallManager(this);
				}
				return m_CallManager;
			}
		}

        public IFtpManager FtpManager
        {
            get
            {
                if (m_FtpManager == null)
                {
                    m_FtpManager = new AndroidFtpManager(this);
                }
                return m_FtpManager;
            }
        }


		/// <summary>
		/// 表示开始连接设备时发生
		/// </summary>
		public event EventHandler BeginConnected;

		/// <summary>
		/// 表示设备的连接过程已结束，包括连接成功或失败
		/// </summary>
		public event EventHandler EndConnected;

		/// <summary>
		/// 表示连接设备成功
		/// </summary>
		public event EventHandler Connected;

		/// <summary>
		/// 设备断开后发生。
		/// </summary>
		public event EventHandler DisConnected;

		/// <summary>
		/// 进入恢复模式
		/// </summary>
		public event EventHandler EnteredRestoreMode;

		/// <summary>
		/// 恢复模式结束
		/// </summary>
		public event EventHandler LeavedRestoreMode;

		/// <summary>
		/// 表示连接进度发生变化
		/// </summary>
		public event ConnectionStepChangedEventHandler ConnectStepChanged;

		#region ICancelTaskMgr

		/// <summary>
		/// ConnectUsb stores the storage load task here while it waits on it, so that CancelConnect
		/// can cancel that task. It is reset to null once the wait ends.
		/// </summary>
		IAsyncTask m_WorkingTask;
		/// <summary>
		/// 当前正在执行的任务
		/// </summary>
		public IAsyncTask WorkingTask
		{
			get { return m_WorkingTask; }
			set { m_WorkingTask = value; }
		}

		/// <summary>
		/// Mirrors connectionCancelled, so a task that checks this manager sees a connect
		/// cancellation as soon as CancelConnect sets the flag.
		/// </summary>
		public bool IsCancelled
		{
			get { return connectionCancelled; }
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose(false) does nothing, because all cleanup here is of managed objects reached only
		/// when disposing is true.
		/// </summary>
		~AndroidDevice()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Manager state is reset before the session is disposed, while the managers can still
		/// reach this device's session.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DetachManagerEvents();
				m_Session.Dispose();
			}
		}

		#endregion

        /// <summary>
        /// Non-empty IMEIs on both sides decide equality by exact match. Otherwise two USB devices
        /// compare their Ids ignoring case, and all other cases fall back to reference equality.
        /// For example, a WiFi device with an empty IMEI never equals a different instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            AndroidDevice device = obj as AndroidDevice;
            if (device != null)
            {
                if (!string.IsNullOrEmpty(device.m_DeviceInfo.IMEI) && !string.IsNullOrEmpty(m_DeviceInfo.IMEI))
                {
                    return device.m_DeviceInfo.IMEI == m_DeviceInfo.IMEI;
                }
                else if (device.ConnectionMode == this.ConnectionMode && this.ConnectionMode == DeviceConnectionMode.USB)
                {
                    return string.Compare(device.m_DeviceInfo.Id, m_DeviceInfo.Id, StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
      
		#region 事件触发

		void OnSession(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Disconnects that arrive while Connecting are ignored. This covers the connect loops' own
		/// session drops, such as the one after a load timeout, so they raise no DisConnected, and
		/// the loop sets the final status itself.
		/// </summary>
		void OnDeviceDisconnected(object sender, EventArgs e)
		{
            if (m_Status != DeviceConnectionStatus.Connecting)
            {
                m_Status = DeviceConnectionStatus.Offline;
                OnDisconnected(e);
            }
		}

		/// <summary>
		/// Each heartbeat from the command session re-evaluates restore mode.
		/// </summary>
		void OnSessionHeartCheck(object sender, EventArgs e)
		{
			CheckRestoreMode(sender);
		}

		/// <summary>
		/// 重置各管理器的状态
		/// </summary>
		private void DetachManagerEvents()
		{
            if (m_DeviceInfo != null)
            {
                m_DeviceInfo.ResetSyncState();
            }
			if (m_PhotoManager != null)
			{
				m_PhotoManager.ResetSync();
			}
			if (m_MusicManager != null)
			{
				m_MusicManager.ClearLocalData();
			}
			if (m_VideoManager != null)
			{
				m_VideoManager.Reset();
			}
			if (m_ContactManager != null)
			{
				m_ContactManager.ResetSync();
			}
			if (m_SmsManager != null)
			{
				m_SmsManager.ClearThreads();
			}
			if (m_AppManager != null)
			{
				m_AppManager.Reset();
			}
			if (m_CallManager != null)
			{
				m_CallManager.RefreshCallLog();
			}
			if (m_CalendarManager != null)
			{
				m_CalendarManager.Reset();
			}
			if (m_StorageInfos != null)
			{
				m_StorageInfos.ResetSync();
			}
			if (m_Statistics != null)
			{
				m_Statistics.ResetAll();
			}
		}

		#endregion

		#region 进入恢复模式
		/// <summary>
		/// 进入恢复模式
		/// </summary>
		/// <returns>是否处于恢复模式</returns>
		public bool EnterRestoreMode()
		{
			// The event fires before the flag is set, so handlers still see IsRestoreMode as
			// false. The return value is always true.
			if (!m_IsRestoreMode)
			{
				OnEnteredRestoreMode(EventArgs.Empty);
				m_IsRestoreMode = true;
			}
			return m_IsRestoreMode;
		}

		/// <summary>
		/// 离开恢复模式
		/// </summary>
		/// <returns></returns>
		public bool LeaveRestoreMode()
		{
			// The event fires while the flag is still true. The method returns true only when the
			// mode actually changed.
			if (m_IsRestoreMode)
			{
				OnLeavedRestoreMode(EventArgs.Empty);
				m_IsRestoreMode = false;
				return true;
			}
			return false;
		}
		#endregion

		#region Connect
        /// <summary>
        /// 在开始设备连接动作之前，可到此方法进行检查操作
        /// </summary>
        /// <returns></returns>
        public DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            // USB prepare status starts by assuming adb is installed, and adds the debug interface
            // flag when the expected interface node is found, and the handler flag when its vendor
            // and driver suit adb.
            if (m_ConnectionMode == DeviceConnectionMode.USB)
            {
                DeviceConnectPrepareStatus prepareStatus = DeviceConnectPrepareStatus.DeviceInterfaceOk | DeviceConnectPrepareStatus.SoftwareOk;

                IDeviceNodeInfo adbDevice = m_DeviceInfo.FindExpectInterface();
                if (adbDevice != null)
                {
                    prepareStatus |= DeviceConnectPrepareStatus.DriverOk;

                    // The handler check applies only when both the device node and the adb
                    // interface node are available.
                    if (m_DeviceInfo.Status == DeviceNodeStatus.OK && adbDevice.Status == DeviceNodeStatus.OK)
                    {
                        // Because && binds tighter than ||, this reads as: the VID is neither
                        // listed value, or the interface class GUID equals AndroidWinUSBClassId.
                        // For example, VID 0x18D1 with any other class GUID does not get
                        // ServiceOk.
                        if (m_DeviceInfo.VID != 0x18D1 && m_DeviceInfo.VID != 0x04E8
                            || adbDevice.ClassGuid == NativeMethods.AndroidWinUSBClassId)
                        {
                            prepareStatus |= DeviceConnectPrepareStatus.ServiceOk;
                        }
                    }
                }
                return prepareStatus;
            }

            // WiFi mode has no local driver or interface to check, so all four flags are reported.
            return DeviceConnectPrepareStatus.DeviceInterfaceOk | DeviceConnectPrepareStatus.SoftwareOk | DeviceConnectPrepareStatus.DriverOk | DeviceConnectPrepareStatus.ServiceOk;
        }

		/// <summary>
		/// A device already online returns true at once. A second call during an attempt returns
		/// false instead of starting a parallel one. Status is set before BeginConnected fires, so
		/// handlers already see Connecting.
		/// </summary>
		public bool Connect()
		{
			if (this.IsOnline)
			{
				return true;
			}
			if (m_Status == DeviceConnectionStatus.Connecting)
			{
				return false;
			}
			m_Status = DeviceConnectionStatus.Connecting;

			connectionCancelled = false;
			OnBeginConnected(EventArgs.Empty);
			try
			{
				if (m_ConnectionMode == DeviceConnectionMode.USB)
				{
					return this.ConnectUsb();
				}
				else
				{
					return this.ConnectWiFi(m_WiFiAddress);
				}
			}
			finally
			{
				// The finally block runs on every path once BeginConnected has fired. A cancelled
				// attempt closes the session, EndConnected is always raised, and the flag is
				// cleared for the next attempt.
				if (connectionCancelled)
				{
					DisConnect();
				}
				OnEndConnected(EventArgs.Empty);
				connectionCancelled = false;
			}
		}

		/// <summary>
		/// The returned task runs Connect, and its progress follows the reported connect steps.
		/// </summary>
		public IAsyncTask BeginConnect(AsyncCallback callback, object state)
		{
			AsyncConnectTask task = new AsyncConnectTask(this, callback, state);
			task.Start();
            return task;
		}

        /// <summary>
        /// When isCancel is true the task is cancelled; otherwise this blocks until it finishes.
        /// Tasks that are not AsyncConnectTask are ignored.
        /// </summary>
        public void EndConnect(IAsyncTask task, bool isCancel)
        {
            AsyncConnectTask adbTask = task as AsyncConnectTask;
            if(adbTask != null)
            {
                if (isCancel)
                {
                    adbTask.Cancel();
                }
                else
                {
                    adbTask.WaitDone();
                }
            }
        }

		/// <summary>
		/// Runs up to three counted attempts. Each attempt starts the daemon, waits, opens an adb
		/// session by PSN, upgrades the daemon if needed and loads storage info. Only a completed
		/// load within 20 seconds sets Online and returns true.
		/// </summary>
		private bool ConnectUsb()
		{
            // retryTime is the pause between starting the daemon and connecting. It rises from 500
            // to 1000 ms after the first failed session.
            int failTimes = 0;
            int retryTime = 500;
            bool isRestartDaemon = false;
            bool resartedFailed = false;
			if (connectionCancelled)
			{
				m_Status = DeviceConnectionStatus.Offline;
				return false;
			}

			// The outer loop repeats only through the continue after an adb reset. Every other
			// path reaches the break after the catch blocks.
			while (true)
			{
				try
				{
					while (failTimes < 3 && !connectionCancelled)
					{
						try
						{
							// Set after the first failed session, so the second attempt stops the
							// daemon before starting it again.
							if (isRestartDaemon)
							{
								Trace.WriteLine("stop daemon...");
								ReportConnectStep(ConnectionStep.StopDaemon);
								m_DaemonManager.Stop();
								isRestartDaemon = false;
							}

							Trace.WriteLine("start daemon...");
							if (connectionCancelled)
							{
								break;
							}
							ReportConnectStep(ConnectionStep.StartDaemon);
							if (m_DaemonManager.Start())
							{
								if (connectionCancelled)
								{
									break;
								}

								// Gives the freshly started daemon time before the session
								// connects to it.
								Thread.Sleep(retryTime);

								if (connectionCancelled)
								{
									break;
								}
								ReportConnectStep(ConnectionStep.GetDaemonDevice);
                                int startTime = Environment.TickCount;
                                if (m_Session.ConnectViaAdb(m_DeviceInfo.PSN))
								{
									if (connectionCancelled)
									{
										break;
									}
                                    // When the daemon was upgraded the attempt starts over without
                                    // counting a failure, so the session is opened against the new
                                    // daemon.
                                    if (m_DaemonManager.UpgradeDaemon())
                                    {
                                        continue;
                                    }
                                    if (connectionCancelled)
                                    {
                                        break;
                                    }
                                    // A connected session may not be in a command session, and
                                    // then the attempt counts as a failure.
                                    if (m_Session.CommandSession.InSession)
									{
										ReportConnectStep(ConnectionStep.Loading);
										m_WorkingTask = StorageInfos.Load(null, null);
										// Waits at most 20 seconds. A timeout drops the command
										// session and counts as a failed attempt.
										if (m_WorkingTask.WaitDone(20 * 1000))
										{
											if (connectionCancelled)
											{
												break;
											}
											m_WorkingTask = null;
											m_Status = DeviceConnectionStatus.Online;
											ReportConnectStep(ConnectionStep.Finished);
											OnConnected(EventArgs.Empty);
											return true;
										}
										else
										{
											m_WorkingTask = null;
											m_Session.CommandSession.DisConnect();
										}
									}
								}
								// Worked trace: a first failed session sets failTimes to 1 and
								// restarts the daemon immediately, skipping the 2-second pause. A
								// second failure brings it to 2, and a third to 3, which ends the
								// loop.
								retryTime = 1000;
								if (failTimes == 0)
								{
									isRestartDaemon = true;
									failTimes++;
									continue;
								}
							}
							else if (failTimes > 0 && !resartedFailed)
							{
								// Reached when the daemon fails to start on a later attempt. The
								// daemon app is uninstalled and reinstalled at most once, guarded
								// by resartedFailed, and a failed install ends the loop.
								Trace.WriteLine("daemon start failed");
                                resartedFailed = true;
                                bool result = m_DaemonManager.UninstallApp(true);
								if (!m_DaemonManager.InstallDaemonApp())
								{
									break;
								}
							}
						}
						catch (DeviceNotFoundException)
						{
						}
						catch (DaemonMissingException)
						{
                            // A missing daemon app is installed, and that attempt still counts as
                            // a failure. A failed install ends the loop.
                            if (!m_DaemonManager.InstallDaemonApp())
                            {
                                break;
                            }
						}
						failTimes++;
						if (connectionCancelled)
						{
							break;
						}
						// Pause between counted attempts. A cancel during the pause is seen at the
						// next loop check.
						Thread.Sleep(2 * 1000);
					}
				}
				catch (AdbDeviceOfflineException)
				{
                    Trace.WriteLine("FixOffline is not work ！！！！！？？？？！！！！！");
                    // An adb reset is tried only when no attempt has failed yet. On success
                    // failTimes becomes 1 and the outer loop re-enters the attempt loop.
                    if (failTimes == 0)
                    {
                        if (m_DeviceInfo.TryResetAdb())
                        {
                            failTimes++;
                            continue;
                        }
                    }
					// This also applies when the reset was not tried or did not succeed.
					m_Status = DeviceConnectionStatus.Offline;
				}
				catch (DeviceNeedAuthException)
				{
					// Auth survives the final check below, which only replaces Connecting.
					m_Status = DeviceConnectionStatus.Auth;
				}
				catch (DeviceNotFoundException)
				{
				}
				catch (Exception err)
				{
					Trace.WriteLine(err.Message);
				}
				break;
			}
			// Any exit that left the status at Connecting, such as a cancel or running out of
			// attempts, ends as Offline.
			if (m_Status == DeviceConnectionStatus.Connecting)
			{
				m_Status = DeviceConnectionStatus.Offline;
			}

            return false;
        }

		/// <summary>
		/// Makes three attempts with pauses of 1, 2 and 3 seconds after each failure. A daemon
		/// upgrade uses up an attempt and skips the pause. Every exit except success sets Offline.
		/// </summary>
		private bool ConnectWiFi(string ipAddress)
		{
            int retryTime = 1000;
			for (int i = 0; i < 3; i++)
			{
				if (connectionCancelled)
				{
					break;
				}
				ReportConnectStep(ConnectionStep.GetDaemonDevice);
				if (m_Session.ConnectByAddress(ipAddress))
				{
					if (connectionCancelled)
					{
						break;
					}
					if (m_DaemonManager.UpgradeDaemon())
					{
						continue;
					}
					if (connectionCancelled)
					{
						break;
					}
					if (m_Session.CommandSession.InSession)
					{
						if (connectionCancelled)
						{
							break;
						}
						ReportConnectStep(ConnectionStep.Loading);
						// The load task is kept local here, so cancellation is seen only through
						// the flag checked after the wait.
						IAsyncTask task = StorageInfos.Load(null, null);
						if (task.WaitDone(20 * 1000))
						{
							if (connectionCancelled)
							{
								break;
							}
							m_Status = DeviceConnectionStatus.Online;
							ReportConnectStep(ConnectionStep.Finished);
							OnConnected(EventArgs.Empty);
							return true;
						}
						m_Session.CommandSession.DisConnect();
					}
				}
				if (connectionCancelled)
				{
					break;
				}
				Thread.Sleep(retryTime);
                retryTime += 1000;
			}
			m_Status = DeviceConnectionStatus.Offline;
			return false;
		}

		/// <summary>
		/// Internal so other classes in the assembly can report steps. Handlers run synchronously
		/// on the thread that reports the step.
		/// </summary>
		internal void ReportConnectStep(ConnectionStep step)
		{
			ReportConnectStep(new ConnectionStepChangedEventArgs(step));
		}

		private void ReportConnectStep(ConnectionStepChangedEventArgs e)
		{
			if (ConnectStepChanged != null)
			{
				ConnectStepChanged(this, e);
			}
		}

		/// <summary>
		/// 取消正在进行的连接
		/// </summary>
		public void CancelConnect()
		{
			// Has no effect unless a connect is in progress. The flag is set first so the loops
			// stop at their next check, then blocking work in the daemon, app manager, session and
			// load task is cancelled.
			if (this.Status == DeviceConnectionStatus.Connecting)
			{
				connectionCancelled = true;
				if (m_DaemonManager != null)
				{
					m_DaemonManager.CancelPendingTask();
				}
				if (m_AppManager != null) 
				{
					m_AppManager.CancelPendingTask();
				}
				m_Session.CancelConnection();

                if (m_WorkingTask != null)
                {
                    m_WorkingTask.Cancel();
                }
			}
		}

		#endregion

		/// <summary>
		/// For Bootloader, any state that adb already reports for this PSN returns a completed
		/// dummy task. Every other case, and any empty state, waits for the device through adb.
		/// </summary>
		public IAsyncTask WaitReady(WaitReadyState expectState, SyncCompletedHandler completed, object userState)
		{
            string state = string.Empty;
            if (expectState == WaitReadyState.Bootloader)
            {
                state = AdbHelper.GetDeviceState(this, this.m_DeviceInfo.PSN);
            }
            if (!string.IsNullOrEmpty(state))
            {
                return new DummyAsyncTask(true, completed, userState);
            }
			return AdbHelper.WaitForDevice(this, this.m_DeviceInfo.PSN, completed, userState);
		}

		/// <summary>
		/// While in restore mode, an online USB device has its daemon restarted on each heartbeat,
		/// with errors ignored. A device that is no longer online leaves restore mode.
		/// </summary>
		private void CheckRestoreMode(object sender)
		{
			if (m_IsRestoreMode)
			{
				if (this.IsOnline)
				{
					if (m_ConnectionMode == DeviceConnectionMode.USB)
					{
						try
						{
							m_DaemonManager.Start();
						}
						catch (Exception)
						{
						}
					}
				}
				else
				{
					bool isleaved = LeaveRestoreMode();
				}
			}
		}

        /// <summary>
        /// 断开与设备的连接
        /// </summary>
        public bool DisConnect()
        {
            // Cancels an attempt in progress first, then always closes the session and returns
            // true.
            DeviceConnectionStatus oldStatus = m_Status;
            if (oldStatus == DeviceConnectionStatus.Connecting)
            {
                CancelConnect();
            }

            m_Session.Close();
            return true;
        }

		/// <summary>
		/// Polls for up to 3 seconds until IsOnline turns false. The adb server is stopped only if
		/// adb lists no devices or only this PSN. For example, with ["X"] and PSN "X" it is
		/// stopped, but with ["X","Y"] it keeps running.
		/// </summary>
		public bool Eject()
		{
            this.DisConnect();
            if (m_ConnectionMode == DeviceConnectionMode.USB)
            {
                int startTime = Environment.TickCount;
                do
                {
                } while (IsOnline && Environment.TickCount - startTime < 3000);
                string[] devices = AdbHelper.GetAdbDevices();
                bool exists = Array.Exists<string>(devices, delegate(string s) { return s == m_DeviceInfo.PSN; });
                if (devices.Length == 0 || (exists && devices.Length == 1))
                {
                    AdbHelper.KillADBServer();
                }
            }
            return !IsOnline;
		}

		/// <summary>
		/// Shutdown is not supported, so this always returns false.
		/// </summary>
		public bool Shutdown()
		{
			return false;
		}

		/// <summary>
		/// Counts the reboot as successful only when the adb command produces no output.
		/// </summary>
		public bool Reboot()
		{
			string str = AdbHelper.Execute(this, "reboot", m_DeviceInfo.PSN);
			return string.IsNullOrEmpty(str);
		}

		/// <summary>
		/// Works only over USB. A failed capture returns null. The rotation rules depend on the
		/// lowercased model string.
		/// </summary>
		public Bitmap GetScreenshot()
		{
			if (m_ConnectionMode != DeviceConnectionMode.USB)
			{
				return null;
			}

			AdbScreenGrabber capture = new AdbScreenGrabber(m_DeviceInfo.PSN);
			Bitmap image = null;
			try
			{
				image = capture.CaptureScreen();
			}
			catch
			{
			}
			if (image != null)
			{
                string lowerModel = m_DeviceInfo.Model.ToLower();
                // Models containing "a500" get a fixed 90-degree turn and skip the orientation
                // check below.
                if (lowerModel.Contains("a500"))
                {
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    return image;
                }
                else if (lowerModel.Contains("v880") || lowerModel.Contains("p7500"))
                {
                    image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
				// Landscape frames are turned to portrait. For example, an 800x480 image rotated
				// 90 degrees becomes 480x800, and models containing "p1000" turn 270 degrees
				// instead.
				if (image.Width >= image.Height)
				{
                    if (lowerModel.Contains("p1000"))
                    {
                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    }
                    else
                    {
                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    }
				}
			}
			return image;
		}

		/// <summary>
		/// Closes the session directly, without cancelling a connect attempt in progress.
		/// </summary>
		internal void ReleaseSession()
		{
			m_Session.Close();
		}
		public void RemoveTransferSession(ZALRELIN.Device.Android.Protocols.FileTransferSession ses)
		{
			m_Session.RemoveFileSession(ses);
		}

		#region Event

		private void OnBeginConnected(EventArgs e)
		{
			if (BeginConnected != null)
			{
				BeginConnected(this, e);
			}
		}

		private void OnEndConnected(EventArgs e)
		{
			if (EndConnected != null)
			{
				EndConnected(this, e);
			}
		}

		private void OnConnected(EventArgs e)
		{
			if (Connected != null)
			{
				Connected(this, e);
			}
		}

		/// <summary>
		/// Sets Offline itself, so every path that raises DisConnected leaves the status
		/// consistent.
		/// </summary>
		private void OnDisconnected(EventArgs e)
		{
            m_Status = DeviceConnectionStatus.Offline;
			if (DisConnected != null)
			{
				DisConnected(this, e);
			}
		}

		private void OnEnteredRestoreMode(EventArgs e)
		{
			if (EnteredRestoreMode != null)
			{
				EnteredRestoreMode(this, e);
			}
		}

		private void OnLeavedRestoreMode(EventArgs e)
		{
			if (LeavedRestoreMode != null)
			{
				LeavedRestoreMode(this, e);
			}
		}

		#endregion

		/// <summary>
		/// 异步连接设备的任务，根据连接步骤报告进度
		/// </summary>
		private class AsyncConnectTask : AsyncTask
		{
			/// <summary>
			/// The device whose Connect this task runs and whose step events it turns into
			/// progress.
			/// </summary>
			private AndroidDevice m_Device;
			private int m_Progress;

			public AsyncConnectTask(AndroidDevice device, AsyncCallback callback, object state)
				: base(false, state, callback)
			{
				m_Device = device;
			}

			/// <summary>
			/// During a connect the cancel is sent to the device so its loops stop. Otherwise it
			/// falls through to the base task's cancel.
			/// </summary>
			public override void Cancel()
			{
				if (m_Device.Status == DeviceConnectionStatus.Connecting)
				{
					m_Device.CancelConnect();
				}
				else
				{
					base.Cancel();
				}
			}

			/// <summary>
			/// Step events are listened to only while Connect runs. Progress reaches 100 only if
			/// the device ends online, and the result is whatever Connect returned.
			/// </summary>
			protected override bool Work()
			{
				UpdateProgress(10);
				m_Device.ConnectStepChanged += OnConnectStepChanged;
				bool result = false;
				try
				{
					result = m_Device.Connect();
				}
				finally
				{
					m_Device.ConnectStepChanged -= OnConnectStepChanged;
					if (m_Device.IsOnline)
					{
						UpdateProgress(100);
					}
				}
				return result;
			}

			/// <summary>
			/// Progress only moves forward. After 40, a StopDaemon step from a retry (20) is
			/// ignored.
			/// </summary>
			private void UpdateProgress(int progress)
			{
				if (progress > m_Progress)
				{
					m_Progress = progress;
					base.SetProgress(progress);
				}
			}

			/// <summary>
			/// Maps each connect step to a fixed percentage. Steps not listed leave progress
			/// unchanged.
			/// </summary>
			private void OnConnectStepChanged(object sender, ConnectionStepChangedEventArgs e)
			{
				switch (e.Step)
				{
					case ConnectionStep.StopDaemon:
						UpdateProgress(20);
						break;
					case ConnectionStep.StartDaemon:
						UpdateProgress(30);
						break;
					case ConnectionStep.GetDaemonDevice:
						UpdateProgress(40);
						break;
					case ConnectionStep.UpdateDaemon:
						UpdateProgress(60);
						break;
					case ConnectionStep.StartSession:
						UpdateProgress(70);
						break;
					case ConnectionStep.Loading:
						UpdateProgress(80);
						break;
					case ConnectionStep.Finished:
						UpdateProgress(100);
						break;
				}
			}
		}
	
	}
}
