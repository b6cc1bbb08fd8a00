using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading;

using MonoMac.Foundation;
using MonoMac.AppKit;

using MobileTrans.UI;
using ZALRELIN.Device;
using ZALRELIN.DeviceManagement;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using A;

namespace MobileTrans
{
	public class ConnectController : NSObject
	{
/// <summary>
/// Creates the seven statistics items first, so that getters such as StatLoaded and HaveCopy can
/// read them. The default icons are full paths under the main bundle's resource folder.
/// </summary>
public ConnectController ()
		{
			InitStatControls ();
			
			// Stays Destination unless a caller assigns the public field; every UI call in this
			// class branches on it to pick the Target or Source identifier.
			deviceType = DeviceTypes.Destination;
			
			defaultPhoneImage = NSBundle.MainBundle.ResourcePath + "/ios.png";
			defaultAndroidImage = NSBundle.MainBundle.ResourcePath + "/android.png";
		}
		
		/// <summary>
		/// The device whose events are hooked; handlers stay attached only while it is held here,
		/// and the Device setter swaps them.
		/// </summary>
		private IMobileDevice device;
		/// <summary>
		/// Task returned by BeginConnect; SafeOnEndConnected clears it and CancelCurTask cancels
		/// it.
		/// </summary>
		private IAsyncTask connectTask;
		/// <summary>
		/// Last page passed to ShowPage; RefreshUI shows it again.
		/// </summary>
		private ConnectionPageType currentPage;

		/// <summary>
		/// Path or URL of the icon last applied or being downloaded. LoadDeviceImage compares
		/// against it to skip repeat work, and RefreshUI clears it to force a reload.
		/// </summary>
		private string phoneImagePath;
		private string defaultPhoneImage;
		private string defaultAndroidImage;
		
		/// <summary>
		/// Static, so it is shared by every instance: end-of-connect handling from all controllers
		/// is serialized through it.
		/// </summary>
		private static object uiLock = new object ();

		/// <summary>
		/// Device ids in order of use, oldest first, for the rotation in SwitchToAnotherDevice;
		/// created on first use.
		/// </summary>
		private List<string> usedDeviceIds;
		
		/// <summary>
		/// Receives all state shown to the user; many methods dereference it without a null check,
		/// so it must be assigned before a device is set.
		/// </summary>
		public MobileTrans.UI.Transface transUI;

		public DeviceTypes deviceType;
		
		public event EventHandler DeviceChanged;
		public event EventHandler DeviceLoaded;
		public event EventHandler DeviceDisConnected;
		public event EventHandler DeviceStatChanged;
		public event EventHandler SwitchAnotherDeviceClick;
		public event EventHandler DeviceStateLoaded;
		
		/// <summary>
		/// Pending WaitReady task started by a prompt; it is cancelled before a new one starts and
		/// when the device changes.
		/// </summary>
		private IAsyncTask waitTask;
		/// <summary>
		/// Tip window currently shown modally, kept so that a device change or OnDeviceReady can
		/// close it.
		/// </summary>
		private NSWindow currSheetWindow;
		/// <summary>
		/// Alert sheet currently running, kept so that a device change or OnDeviceReady can end it.
		/// </summary>
		private NSAlert currAlert;
		/// <summary>
		/// Set to false when a prompt starts waiting and to true when OnDeviceReady sees Success;
		/// SafeOnEndConnected reports a general error only if it is still false after the prompt
		/// returns.
		/// </summary>
		private Boolean isReadySuccess;
		
		/// <summary>
		/// One statistics item per transfer category; all seven are created in InitStatControls and
		/// always handled together.
		/// </summary>
		private ContactStatisticsItem stContact;
		private SmsStatisticsItem stSMS;
		private CalllogStatisticsItem stCallLog;
		private AppStatisticsItem stApp;
		private PhotoStatisticsItem stPhoto;
		private MusicStatisticsItem stMusic;
		private VideoStatisticsItem stVideo;
		
		/// <summary>
		/// MobileState derived in ShowPage; the queued UI update reads this field when it runs, not
		/// the value at the time it was queued.
		/// </summary>
		private MobileState currstate;
		
		[BrowsableAttribute(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ConnectionPageType CurrentPage
		{
			get
			{
				return this.currentPage;
			}
			set
			{
				this.ShowPage(value);
			}
		}
		
		[BrowsableAttribute(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IMobileDevice Device
		{
			get
			{
				return device;
			}
			set
			{
				if (value != device)
				{
					if (device != null)
					{
						device.Connected -= OnConnected;
						device.DisConnected -= OnDisConnected;
						device.BeginConnected -= OnBeginConnect;
						device.EndConnected -= this.OnEndConnected;
						device.DeviceInfo.Changed -= OnDeviceInfoChanged;
						this.ShowPage(ConnectionPageType.Welcome);
						
						// This cleanup is queued, so it runs after the setter has returned and the
						// new device is already assigned; it reads currAlert and currSheetWindow
						// at that later time.
						BeginInvokeOnMainThread( delegate {
							if (currAlert != null)
							{
								if (waitTask != null)
								{
									waitTask.Cancel();
									waitTask = null;
								}
								// EndSheet followed by StopModal ends the running alert sheet, so
								// the prompt method blocked in RunSheetModal can return.
								NSApplication.SharedApplication.EndSheet(currAlert.Window);
								NSApplication.SharedApplication.StopModal();
								currAlert = null;
							}
							
							// close androidauthor and reconnect.
							if (currSheetWindow != null)
							{
								currSheetWindow.Close();
								currSheetWindow = null;
							}
							// change percent back to zero
							if (deviceType == DeviceTypes.Destination)
							{
								// Resets the connect progress bar of this side to zero, so the
								// next device starts from an empty bar.
								transUI.ChangeMobileConnectProgress(MobileIdentifier.kMobileIdentifier_Target, 0);
							}
							else
							{
								transUI.ChangeMobileConnectProgress(MobileIdentifier.kMobileIdentifier_Source,0);
							}
						});
					}
					device = value;
					if (device != null)
					{
						LoadDefaultDeviceImage();
						device.Connected += OnConnected;
						device.DisConnected += OnDisConnected;
						device.BeginConnected += OnBeginConnect;
						device.EndConnected += this.OnEndConnected;
						device.DeviceInfo.Changed += OnDeviceInfoChanged;
					}
					
					OnDeviceChanged(EventArgs.Empty);
				}
			}
		}

		[BrowsableAttribute(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool StatLoaded
		{
			get
			{
				return stContact.IsLoaded && stSMS.IsLoaded && stCallLog.IsLoaded && stApp.IsLoaded
					&& stPhoto.IsLoaded && stMusic.IsLoaded && stVideo.IsLoaded;
			}
		}

		[BrowsableAttribute(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool HaveCopy
		{
			get
			{
				bool haveCopy = stContact.CanCopy && stContact.SaveChecked;
				haveCopy |= stSMS.CanCopy && stSMS.SaveChecked;
				haveCopy |= stCallLog.CanCopy && stCallLog.SaveChecked;
				haveCopy |= stApp.CanCopy && stApp.SaveChecked;
				haveCopy |= stPhoto.CanCopy && stPhoto.SaveChecked;
				haveCopy |= stMusic.CanCopy && stMusic.SaveChecked;
				haveCopy |= stVideo.CanCopy && stVideo.SaveChecked;
				return haveCopy;
			}
		}

		[BrowsableAttribute(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanCopyContacts
		{
			get
			{
				return stContact.Enabled && stContact.SaveChecked;
			}
		}

		/// <summary>
		/// A category is transferred when it is Enabled and SaveChecked. Enabled is set by
		/// OnStatItemLoaded or SetStatisticEnabled, and SaveChecked by SetTransferContentChecked.
		/// </summary>
		public TransferParam GetTransferParam()
		{
			TransferParam param = new TransferParam();
			param.ContactNeedTransfer = stContact.Enabled && stContact.SaveChecked;
			param.SMSNeedTransfer = stSMS.Enabled && stSMS.SaveChecked;
			param.CallLogNeedTransfer = stCallLog.Enabled && stCallLog.SaveChecked;
			param.AppNeedTransfer = stApp.Enabled && stApp.SaveChecked;
			param.PhotoNeedTransfer = stPhoto.Enabled && stPhoto.SaveChecked;
			param.MusicNeedTransfer = stMusic.Enabled && stMusic.SaveChecked;
			param.VideoNeedTransfer = stVideo.Enabled && stVideo.SaveChecked;
			return param;
		}

		/// <summary>
		/// Sends item counts through FormatNumbersRegion, using 100 as the second argument for
		/// music and contacts and 10 for the others. Music and video counts are sent only when the
		/// device reports an SD card. The CheckContent value joins seven status codes in a fixed
		/// order: contacts, SMS, call log, apps, photos, music, video.
		/// </summary>
		public void CBSDataCollectTransInfo()
		{
			using (new NSAutoreleasePool ())
			{
				if (device != null)
				{
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("AppCount", Utils.FormatNumbersRegion ((long)stApp.TotalCount, 10));
					if (device.IsSDCardExists)
					{
						Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("MusicCount", Utils.FormatNumbersRegion ((long)stMusic.TotalCount, 100));
						Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("VideoCount", Utils.FormatNumbersRegion ((long)stVideo.TotalCount, 10));
					}
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("PhotoCount", Utils.FormatNumbersRegion ((long)stPhoto.TotalCount, 10));
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("ContactCount", Utils.FormatNumbersRegion ((long)stContact.TotalCount, 100));
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("SMSCount", Utils.FormatNumbersRegion ((long)stSMS.TotalCount, 10));
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("CalllogCount", Utils.FormatNumbersRegion ((long)stCallLog.TotalCount, 10));

					string contactStatue = CBSDataCollectCheckStatue ("Constact", stContact);
					string smsStatue = CBSDataCollectCheckStatue ("SMS", stSMS);
					string callLogStatue = CBSDataCollectCheckStatue ("CallLog", stCallLog);
					string appStatue = CBSDataCollectCheckStatue ("App", stApp);
					string photoStatue = CBSDataCollectCheckStatue ("Photo", stPhoto);
					string musicStatue = CBSDataCollectCheckStatue ("Music", stMusic);
					string videoStatue = CBSDataCollectCheckStatue ("Video", stVideo);
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("CheckContent",
						string.Format ("{0}_{1}_{2}_{3}_{4}_{5}_{6}", contactStatue, smsStatue, callLogStatue, appStatue, photoStatue, musicStatue, videoStatue));
				}
			}
		}

		private string CBSDataCollectCheckStatue(string name, TransferStatisticsItem item)
		{
			// Yields "0" when the item is disabled, "1" when it is enabled but unchecked and "2"
			// when it is enabled and checked, followed by the name. For example, an enabled,
			// unchecked SMS item gives "1SMS", and a full CheckContent value looks like
			// "2Constact_1SMS_0CallLog_…".
			string statue = !item.Enabled ? "0" : (!item.SaveChecked ? "1" : "2");
			return string.Format ("{0}{1}", statue, name);
		}

		private void InitStatControls()
		{
			stContact = new ContactStatisticsItem();
			stSMS = new SmsStatisticsItem();
			stCallLog = new CalllogStatisticsItem();
			stApp = new AppStatisticsItem();
			stPhoto = new PhotoStatisticsItem();
			stMusic = new MusicStatisticsItem();
			stVideo = new VideoStatisticsItem();

			// Each item's itemLoaded event is routed to OnStatItemLoaded together with its
			// matching TransferContent, so the handler can update the right UI row.
			stContact.itemLoaded += (sender, e) => OnStatItemLoaded(stContact, TransferContent.kTransferContent_Contacts);
			stSMS.itemLoaded += (sender, e) => OnStatItemLoaded(stSMS, TransferContent.kTransferContent_SMS);
			stCallLog.itemLoaded += (sender, e) => OnStatItemLoaded(stCallLog, TransferContent.kTransferContent_Calllog);
			stApp.itemLoaded += (sender, e) => OnStatItemLoaded(stApp, TransferContent.kTransferContent_Application);
			stPhoto.itemLoaded += (sender, e) => OnStatItemLoaded(stPhoto, TransferContent.kTransferContent_Picture);
			stMusic.itemLoaded += (sender, e) => OnStatItemLoaded(stMusic, TransferContent.kTransferContent_Music);
			stVideo.itemLoaded += (sender, e) => OnStatItemLoaded(stVideo, TransferContent.kTransferContent_Video);

			// Only the music and video items report database errors; both go to the same handler.
			stMusic.dbErrored += OniTunesDBError;
			stVideo.dbErrored += OniTunesDBError;
		}

		/// <summary>
		/// Only the source-side controller, which loads the statistics, updates the shared content list. A category is
		/// enabled only when both phones finished loading it, the category is supported, and it
		/// holds at least one item. A category that is not enabled is shown unchecked even if
		/// SaveChecked is set.
		/// </summary>
		private void OnStatItemLoaded(TransferStatisticsItem item, TransferContent content)
		{
			BeginInvokeOnMainThread(delegate {
				if (transUI != null && deviceType == DeviceTypes.Source)
				{
					// A category counts as loaded only when both the source and the destination
					// side have finished. For example, a category with both sides Loaded but
					// TotalCount 0 shows LoadSucceed, disabled and unchecked.
					bool bothLoaded = item.SourceState == UpdateState.Loaded && item.DestState == UpdateState.Loaded;
					bool enabled = !item.NotSupport && bothLoaded && item.TotalCount > 0;
					item.Enabled = enabled;
					transUI.SetContentItemCount(content, item.TotalCount);
					if (item.NotSupport)
					{
						transUI.SetContentState(content, TransferContentState.kTransferContentState_NotSupport);
					}
					else
					{
						transUI.SetContentState(content, TransferContentState.kTransferContentState_LoadSucceed);
						transUI.SetContentEnable(content, enabled);
					}
					// The checkbox follows SaveChecked only while the category is enabled, so the
					// user's choice is kept but not shown for a disabled category.
					transUI.SetContentChecked(content, enabled && item.SaveChecked);
					// Checked after every item, so DeviceStateLoaded is raised each time an item
					// finishes while all seven report IsLoaded.
					if (StatLoaded)
					{
						OnDeviceStateLoad(EventArgs.Empty);
					}
				}
			});
		}

		/// <summary>
		/// The controller's own device is the source and destDevice is the other side. The device
		/// is copied into a local, so the queued work uses the device present at call time. If that
		/// device is null or offline, everything is reset instead. Each category is marked Loading
		/// before LoadStat, and results come back through itemLoaded; forceReload is passed through
		/// unchanged.
		/// </summary>
		public void LoadStatisticsInfo(IMobileDevice destDevice, bool forceReload)
		{
			using (new NSAutoreleasePool()) {
				var sourceDevice = this.device;
				if (sourceDevice != null && sourceDevice.IsOnline) {
					
					BeginInvokeOnMainThread(delegate {
						transUI.SetContentState(TransferContent.kTransferContent_Contacts, TransferContentState.kTransferContentState_Loading);
						stContact.LoadStat(sourceDevice, destDevice, forceReload);
						transUI.SetContentState(TransferContent.kTransferContent_SMS, TransferContentState.kTransferContentState_Loading);
						stSMS.LoadStat(sourceDevice, destDevice, forceReload);
						transUI.SetContentState(TransferContent.kTransferContent_Calllog, TransferContentState.kTransferContentState_Loading);
						stCallLog.LoadStat(sourceDevice, destDevice, forceReload);
						transUI.SetContentState(TransferContent.kTransferContent_Application, TransferContentState.kTransferContentState_Loading);
						stApp.LoadStat(sourceDevice, destDevice, forceReload);
						transUI.SetContentState(TransferContent.kTransferContent_Picture, TransferContentState.kTransferContentState_Loading);
						stPhoto.LoadStat(sourceDevice, destDevice, forceReload);
						transUI.SetContentState(TransferContent.kTransferContent_Music, TransferContentState.kTransferContentState_Loading);
						stMusic.LoadStat(sourceDevice, destDevice, forceReload);
						transUI.SetContentState(TransferContent.kTransferContent_Video, TransferContentState.kTransferContentState_Loading);
						stVideo.LoadStat(sourceDevice, destDevice, forceReload);
					});
				}
				else {
					ResetStatisticsInfo();
				}
			}
		}
		
		/// <summary>
		/// Queued on the main thread: every item is reset and its category is returned to the
		/// Welcome state.
		/// </summary>
		public void ResetStatisticsInfo()
		{
			BeginInvokeOnMainThread( delegate {
				stContact.Reset();
				transUI.SetContentState(TransferContent.kTransferContent_Contacts, TransferContentState.kTransferContentState_Welcome);
				stSMS.Reset();
				transUI.SetContentState(TransferContent.kTransferContent_SMS, TransferContentState.kTransferContentState_Welcome);
				stCallLog.Reset();
				transUI.SetContentState(TransferContent.kTransferContent_Calllog, TransferContentState.kTransferContentState_Welcome);
				stApp.Reset();
				transUI.SetContentState(TransferContent.kTransferContent_Application, TransferContentState.kTransferContentState_Welcome);
				stPhoto.Reset();
				transUI.SetContentState(TransferContent.kTransferContent_Picture, TransferContentState.kTransferContentState_Welcome);
				stMusic.Reset();
				transUI.SetContentState(TransferContent.kTransferContent_Music, TransferContentState.kTransferContentState_Welcome);
				stVideo.Reset();
				transUI.SetContentState(TransferContent.kTransferContent_Video, TransferContentState.kTransferContentState_Welcome);
			});
		}
		
		/// <summary>
		/// Sets all seven items to the same value and mirrors each to the UI directly, without
		/// queueing; this overrides the per-item rule applied in OnStatItemLoaded.
		/// </summary>
		public void SetStatisticEnabled(bool enabled)
		{
			stContact.Enabled = enabled;
			transUI.SetContentEnable(TransferContent.kTransferContent_Contacts, stContact.Enabled);
			stSMS.Enabled = enabled;
			transUI.SetContentEnable(TransferContent.kTransferContent_SMS, stSMS.Enabled);
			stCallLog.Enabled = enabled;
			transUI.SetContentEnable(TransferContent.kTransferContent_Calllog, stCallLog.Enabled);
			stApp.Enabled = enabled;
			transUI.SetContentEnable(TransferContent.kTransferContent_Application, stApp.Enabled);
			stPhoto.Enabled = enabled;
			transUI.SetContentEnable(TransferContent.kTransferContent_Picture, stPhoto.Enabled);
			stMusic.Enabled = enabled;
			transUI.SetContentEnable(TransferContent.kTransferContent_Music, stMusic.Enabled);
			stVideo.Enabled = enabled;
			transUI.SetContentEnable(TransferContent.kTransferContent_Video, stVideo.Enabled);
		}
		
		/// <summary>
		/// Stores the checkbox state only and does not touch the UI; a content value that matches
		/// none of the seven categories is ignored.
		/// </summary>
		public void SetTransferContentChecked (TransferContent content, bool bChecked)
		{
			if(content == TransferContent.kTransferContent_Contacts)
			{
				stContact.SaveChecked = bChecked;
			}
			else if (content == TransferContent.kTransferContent_SMS)
			{
				stSMS.SaveChecked = bChecked;
			}
			else if (content == TransferContent.kTransferContent_Calllog)
			{
				stCallLog.SaveChecked = bChecked;
			}
			else if (content == TransferContent.kTransferContent_Application)
			{
				stApp.SaveChecked = bChecked;
			}
			else if (content == TransferContent.kTransferContent_Picture)
			{
				stPhoto.SaveChecked = bChecked;
			}
			else if (content == TransferContent.kTransferContent_Music)
			{
				stMusic.SaveChecked = bChecked;
			}
			else if (content == TransferContent.kTransferContent_Video)
			{
				stVideo.SaveChecked = bChecked;
			}

		}

		private void UpdateTransContentChecked()
		{
			// Only the Destination side re-pushes SaveChecked as is; the Source side sets its
			// checkboxes in OnStatItemLoaded, where Enabled is also taken into account.
			if (deviceType == DeviceTypes.Destination)
			{
				transUI.SetContentChecked(TransferContent.kTransferContent_Contacts, stContact.SaveChecked);
				transUI.SetContentChecked(TransferContent.kTransferContent_SMS, stSMS.SaveChecked);
				transUI.SetContentChecked(TransferContent.kTransferContent_Calllog, stCallLog.SaveChecked);
				transUI.SetContentChecked(TransferContent.kTransferContent_Application, stApp.SaveChecked);
				transUI.SetContentChecked(TransferContent.kTransferContent_Picture, stPhoto.SaveChecked);
				transUI.SetContentChecked(TransferContent.kTransferContent_Music, stMusic.SaveChecked);
				transUI.SetContentChecked(TransferContent.kTransferContent_Video, stVideo.SaveChecked);
			}
		}

		private void OniTunesDBError(object sender, iTunesDBErrorEventArgs e)
		{
			// InvokeOnMainThread is synchronous, so the thread raising the error waits until the
			// alert sheet is dismissed.
			this.InvokeOnMainThread(delegate {
				this.ShowiTunesDBError(sender, e);
			} );
		}
		
		private void ShowiTunesDBError(object sender, iTunesDBErrorEventArgs e)
		{
			int response = 0;
			string mobileName = e.DestDevice.DeviceInfo.DisplayName;
			int errorCode = e.ErrorCode;
			bool showErrorForm = e.ShowErrorForm;
			currAlert = null;
			
			// The code is tested as a bit mask, and the first matching branch wins; a code
			// containing the bits of both masks shows only the first alert.
			if ((errorCode & 65537) == 65537)
			{
				if (showErrorForm)
				{
					// iPod’s storage of iTunes is damaged.
					currAlert = transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_iTunesDBError, mobileName);
					
					response = currAlert.RunSheetModal(transUI.ConnectWindow);
				}
			}
			else if ((errorCode & 65538) == 65538)
			{
				if (showErrorForm)
				{
					// iPod’s storage of iTunes has never been used.
					currAlert = transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_iTunesCDBError, mobileName);
					response = currAlert.RunSheetModal(transUI.ConnectWindow);
				}
			}
			// ok
			if (response == 1)
			{
				NSWorkspace.SharedWorkspace.LaunchApplication("iTunes");
			}
			currAlert = null;
		}
		
		public void RefreshUI()
		{
			// Clearing the cached path makes LoadDeviceImage apply the icon again even when it has
			// not changed.
			this.phoneImagePath = string.Empty;
			this.ShowPage(this.currentPage);
			this.LoadDeviceImage();
			this.LoadDeviceInfo();
			this.UpdateTransContentChecked();
		}

		/// <summary>
		/// Name and icon are updated first; the connection attempt is queued onto the main thread
		/// after the Connecting page is shown.
		/// </summary>
		private void LoadDevice()
		{
			this.LoadDeviceImage();
			this.LoadDeviceInfo();
			
			if (device != null)
			{
				ShowPage(ConnectionPageType.Connecting);
				
				BeginInvokeOnMainThread(delegate 
				{
					this.TryConnectDevice();
				});
			}
			else
			{
				this.ShowPage(ConnectionPageType.Welcome);
			}
		}
		
		/// <summary>
		/// currentPage and currstate change immediately, while the UI update is queued. Because the
		/// queued delegate reads the currstate field, two quick calls both display the later state.
		/// </summary>
		private void ShowPage(ConnectionPageType page)
		{
			this.currentPage = page;
			MobileState mState = MobileState.kMobileState_Welcome;
			switch (page)
			{
				case ConnectionPageType.Welcome:
					Console.WriteLine("ShowPage ConnectionPageType.Welcome");
					mState = MobileState.kMobileState_Welcome;
					break;
				case ConnectionPageType.Connecting:
					Console.WriteLine("ShowPage ConnectionPageType.Connecting");
					mState = MobileState.kMobileState_Connecting;
					break;
				case ConnectionPageType.Info:
					Console.WriteLine("ShowPage ConnectionPageType.Info");
					mState = MobileState.kMobileState_ConnectSucceed;
					break;
				case ConnectionPageType.Error:
					Console.WriteLine("ShowPage ConnectionPageType.Error");
					mState = MobileState.kMobileState_ConnectFailed;
					break;
			}
			this.currstate = mState;
			Console.WriteLine(currstate);

			BeginInvokeOnMainThread (delegate {
				if(this.deviceType==DeviceTypes.Destination)
				{
					transUI.ChangeMobileState(MobileIdentifier.kMobileIdentifier_Target,currstate);
				}
				else
				{
					transUI.ChangeMobileState(MobileIdentifier.kMobileIdentifier_Source,currstate);
				}
			});
		}

		private void LoadDeviceInfo()
		{
			// With no device the name stays empty, which clears the label for this side.
			string nameTitle = string.Empty;
			if (device != null)
			{
				IDeviceInfo deviceInfo = device.DeviceInfo;
				
				nameTitle = string.Format(@"{0}", deviceInfo.DisplayName);
				Console.WriteLine("LoadDeviceInfo {0}",nameTitle);
			}
			
			
			if (this.transUI != null)
			{
				BeginInvokeOnMainThread (delegate {
					if(this.deviceType==DeviceTypes.Destination)
					{
						transUI.ChangeMobileName(MobileIdentifier.kMobileIdentifier_Target,nameTitle);
					}
					else
					{
						transUI.ChangeMobileName(MobileIdentifier.kMobileIdentifier_Source,nameTitle);
					}
				});
			}
		}
		
		/// <summary>
		/// If a cached file exists, it is applied only when its path differs from the current one.
		/// If there is no cached file and the icon URL differs from phoneImagePath, the platform
		/// default is shown and a download starts. If the URL equals phoneImagePath (already
		/// downloading or failed before), nothing happens. No device or no icon URL falls back to
		/// the defaults.
		/// </summary>
		private void LoadDeviceImage()
		{
			if (device != null && !string.IsNullOrEmpty(device.DeviceInfo.LargeIcon))
			{
				IDeviceInfo deviceInfo = device.DeviceInfo;
				
				string fileName = ZalrelinConfig.AppConfig.WorkingDirectory
					.GetCachedFileName(ZalrelinConfig.AppConfig.WorkingDirectory.DeviceImageCachePath,
				                   deviceInfo.LargeIcon,
				                   true);
				if (File.Exists(fileName))
				{
					if (fileName.CompareTo(this.phoneImagePath) != 0)
					{
						this.phoneImagePath = fileName;
						this.ChangeMobileImage(this.phoneImagePath);
					}
				}
				else if (deviceInfo.LargeIcon != this.phoneImagePath)
				{
					if (device.DeviceInfo.OSPlatform == DevicePlatform.Android)
					{
						this.ChangeMobileImage(this.defaultAndroidImage);
					}
					else
					{
						this.ChangeMobileImage(this.defaultPhoneImage);
					}
					// The URL is stored before the download starts, so repeated calls during the
					// download do not start another one.
					this.phoneImagePath = deviceInfo.LargeIcon;
					this.AsyncLoadImage(this.phoneImagePath);
				}
			}
			else
			{
				LoadDefaultDeviceImage();
			}
		}
		
		private void LoadDefaultDeviceImage()
		{
			// With no device the current icon is left as it is.
			if (device == null)
			{
				return;
			}
			
			if (device.DeviceInfo.OSPlatform == DevicePlatform.Android)
			{
				phoneImagePath = defaultAndroidImage;
			}
			else
			{
				phoneImagePath = defaultPhoneImage;
			}
			
			ChangeMobileImage(phoneImagePath);
		}
		
		private void ChangeMobileImage(string imagePath)
		{
			Console.WriteLine("Will ChangeMobileImage onMainthread for imagePath {0}...", imagePath);
			// The lock covers only scheduling. BeginInvokeOnMainThread queues the image on the
			// main thread, so calls from the worker thread and the main thread do not interleave.
			lock (this)
			{
				this.BeginInvokeOnMainThread(() => {
					// Any failure while building or applying the image is swallowed, leaving the
					// previous icon in place.
					try
					{
						Console.WriteLine("ChangeMobileImage imagePath {0}...", imagePath);
						
						NSImage nsImg = new NSImage(imagePath);
						
						if (deviceType == DeviceTypes.Destination)
						{
							transUI.ChangeMobileIcon(MobileIdentifier.kMobileIdentifier_Target, nsImg);
						}
						else
						{
							transUI.ChangeMobileIcon(MobileIdentifier.kMobileIdentifier_Source, nsImg);
						}
						
					} catch (Exception) {
					} finally {
					}
				});
			}
		}
		
		private void AsyncLoadImage(string imageURL)
		{
			// Runs the download on a thread-pool worker, so the calling thread is not held up by
			// the network fetch.
			ThreadPool.QueueUserWorkItem(DoLoadImage, imageURL);
		}
		
		private void DoLoadImage(object URLobj)
		{
			using (new NSAutoreleasePool()) {
				String imageURL = URLobj as string;
				
				NSUrl nsUrl = new NSUrl(imageURL);
				// NSData.FromUrl fetches the URL synchronously on the worker thread.
				NSData imgData = NSData.FromUrl(nsUrl);
				
				if (imgData != null && imgData.Length > 0)
				{
					NSError error = null;
					string fileName = ZalrelinConfig.AppConfig.WorkingDirectory
						.GetCachedFileName(ZalrelinConfig.AppConfig.WorkingDirectory.DeviceImageCachePath, imageURL, true);
					
					imgData.Save(fileName, false, out error);
					// phoneImagePath switches from the URL to the local file path, which matches
					// the cached-file branch of LoadDeviceImage.
					this.phoneImagePath = fileName;
					
					this.ChangeMobileImage(this.phoneImagePath);
				}
				else
				{
					// On an empty or failed download, the default icon stays and phoneImagePath
					// keeps the URL, so LoadDeviceImage does not retry until the URL changes or
					// RefreshUI clears the path.
					Console.WriteLine(string.Format("Download image URL:{0} failed...", imageURL));
					PhoneTransferTrace.Log(string.Format("Download image URL:{0} failed...", imageURL));
				}
			}
		}
		
		/// <summary>
		/// An online device gets the Info page and DeviceLoaded right away. A device already
		/// connecting is left alone. Otherwise the node status decides: the three usable statuses
		/// go through ConnectPrepareCheck, the three error statuses show the Error page, and any
		/// other status leaves the Connecting page with no further action.
		/// </summary>
		public void TryConnectDevice()
		{
			if (device == null)
			{
				return;
			}
			
			if (device.Status == DeviceConnectionStatus.Online)
			{
				ShowPage(ConnectionPageType.Info);
				OnDeviceLoaded(EventArgs.Empty);
				return;
			}
			
			if (device.Status != DeviceConnectionStatus.Connecting)
			{
				ShowPage(ConnectionPageType.Connecting);
				IDeviceInfo deviceInfo = device.DeviceInfo;
				DeviceNodeStatus nodeStatus = DeviceNodeStatus.OK;
				// Only AOA connections use the interface status the device expects; other modes
				// are treated as OK.
				if (device.ConnectionMode == DeviceConnectionMode.AOA)
				{
					nodeStatus = deviceInfo.ExpectInterfaceStatus;
				}
				else
				{
					nodeStatus = DeviceNodeStatus.OK;
				}
				
				PhoneTransferTrace.Log("TryConnectDevice: nodeStatus = " + 
				                       (deviceInfo as IDeviceNodeInfo).Status.ToString());
				PhoneTransferTrace.Log("TryConnectDevice: ExpectInterfaceStatus = " + 
				                       nodeStatus.ToString());
				
				switch (nodeStatus)
				{
					case DeviceNodeStatus.OK:		// MTP & PTP
					case DeviceNodeStatus.AndroidADB:	// Android’s MTP
					case DeviceNodeStatus.AndroidAOADebug:	// Android’s MTP
						DeviceConnectPrepareStatus prepareStatus = device.ConnectPrepareCheck();
						// All bits of AllOk must be set to pass. iOS devices skip this test and
						// always go to StartConnect.
						if ((prepareStatus & (DeviceConnectPrepareStatus.AllOk))
						    != (DeviceConnectPrepareStatus.AllOk) && (deviceInfo.OSPlatform != DevicePlatform.iOS))
						{
							PhoneTransferTrace.Log("TryConnectDevice: ConnectPrepareStatus = " + 
							                       prepareStatus.ToString());
							
							//Android
							if (deviceInfo.OSPlatform == DevicePlatform.Android || deviceInfo.OSPlatform == DevicePlatform.Windows)
							{
								// The USB-debugging tip is shown only when MTP is not reported as
								// disabled, the node itself is OK and DeviceHelper reports no
								// pending install events for 10.
								if ((prepareStatus & (DeviceConnectPrepareStatus.MTP_DISABLED))
								    != (DeviceConnectPrepareStatus.MTP_DISABLED) &&
								    (deviceInfo as IDeviceNodeInfo).Status == DeviceNodeStatus.OK && !DeviceHelper.IsPendingInstallEvents(10))
								{
									string deviceversion = string.Format("MacOSX{0}.{1}.{2}", TransUtils.MacOSXVersionMajor(), TransUtils.MacOSXVersionMinor(), TransUtils.MacOSXVersionBugFix());
									Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("RemindUSBDebug",device.DeviceInfo.Model + "_" + deviceversion);
									
									// The tip is shown only when no sheet is attached, so prompts
									// are never stacked; currSheetWindow is set while it is up so
									// that a device change can close it.
									if(transUI.ConnectWindow.AttachedSheet==null)
									{
										TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
										
										currSheetWindow = transUI.USBDebugTipWindow;
										TransferUIUtil.SharedInstance().ShowModalWindow(transUI.USBDebugTipWindow);
										currSheetWindow = null;
									}

								}
							}
							// If the device is still not online after the checks, the Error page
							// is shown; OnConnectError repeats the online check.
							if (device != null && device.Status != DeviceConnectionStatus.Online)
							{//Device has Disconnected
								OnConnectError();
							}
						}
						else
						{
							StartConnect();
						}
						break;
					case DeviceNodeStatus.IPhoneModeSettingError:
					case DeviceNodeStatus.AndroidADK2ModeError:
					case DeviceNodeStatus.Disabled:
						OnConnectError();
						break;
				}
			}
		}

		private void StartConnect()
		{
			Console.WriteLine("StartConnect with device {0}...", device.DeviceInfo.DisplayName);
			
			// Progress handlers are attached only when a task is returned; connectTask keeps the
			// task for CancelCurTask.
			var task = device.BeginConnect(null, null);
			connectTask = task;
			if (task != null)
			{
				task.ProgressChanged += OnConnectProgressChanged;
			}
		}

		private void OnConnectProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			BeginInvokeOnMainThread(() => {
				Console.WriteLine("SafeOnConnectProgressChanged {0}...", e.ProgressPercentage);
				
				if (this.transUI != null)
				{
					if (deviceType == DeviceTypes.Destination)
					{
						// The percentage is scaled to a 0–1 fraction; for example, 45 becomes
						// 0.45.
						transUI.ChangeMobileConnectProgress(MobileIdentifier.kMobileIdentifier_Target, ((float)e.ProgressPercentage) / 100);
					}
					else
					{
						transUI.ChangeMobileConnectProgress(MobileIdentifier.kMobileIdentifier_Source, ((float)e.ProgressPercentage) / 100);
					}
				}
				
			} );
		}

		#region CBS
		/// <summary>
		/// Sends one driver-install counter per platform; any platform other than Android, iOS or
		/// Symbian sends nothing.
		/// </summary>
		private void CBSDataCollectDriverInstall()
		{
			using (new NSAutoreleasePool ()) {
				switch (device.DeviceInfo.OSPlatform) {
				case DevicePlatform.Android:
					Syromex.CBS.ProductClient.CommIncreaseDataCollect("OtherCompetitors","InstallDriver_Android");
					break;
				case DevicePlatform.iOS:
					Syromex.CBS.ProductClient.CommIncreaseDataCollect("OtherCompetitors","InstallDriver_iTunes");
					break;
				case DevicePlatform.Symbian:
					Syromex.CBS.ProductClient.CommIncreaseDataCollect("OtherCompetitors","InstallDriver_Symbian");
					break;
				}
			}
		}
		
		/// <summary>
		/// iOS sends "Has" plus the device class when the info object implements IIOSDeviceInfo.
		/// Symbian sends HasNokia only when the manufacturer contains NOKIA, ignoring case. Other
		/// platforms send nothing.
		/// </summary>
		private void CollectDevicePlatform ()
		{
			using (new NSAutoreleasePool ()) {
				DevicePlatform platform = device.DeviceInfo.OSPlatform;
				switch (platform) {
				case DevicePlatform.iOS: {
					if (device.DeviceInfo is ZALRELIN.Device.IOS.IIOSDeviceInfo) {
						Syromex.CBS.ProductClient.CommIncreaseDataCollect ("TransPlatform", "Has" + (device.DeviceInfo as ZALRELIN.Device.IOS.IIOSDeviceInfo).DeviceClass);
					Console.WriteLine("CollectDevicePlatform iOS...");
					}
					break;
				}
				case DevicePlatform.Symbian: {
					string deviceManufacturer = device.DeviceInfo.Manufacturer;
					if (!string.IsNullOrEmpty (deviceManufacturer) && deviceManufacturer.IndexOf ("NOKIA", StringComparison.CurrentCultureIgnoreCase) >= 0) {
						Syromex.CBS.ProductClient.CommIncreaseDataCollect ("TransPlatform", "HasNokia");
						Console.WriteLine("CollectDevicePlatform Symbian...");
					}
						break;
				}
				}
			}
		}
#endregion
		/// <summary>
		/// Android, iOS and Symbian each send platform plus OS version, and Android also sends root
		/// status. After that, every platform sends manufacturer and model, brand, carrier (when
		/// present), the screen size as width*height, total storage and SD card presence.
		/// </summary>
		private void CBSDataCollectDeviceVersion()
		{
			using (new NSAutoreleasePool ())
			{
				DevicePlatform platform = device.DeviceInfo.OSPlatform;
				switch (platform) {
				case DevicePlatform.Android: {	
						Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceOsUnique_Android", Utils.ProcessCBSData (device.DeviceInfo.OSPlatform + "_" + device.DeviceInfo.OSVersion));
					if (device.DeviceInfo.HasRoot) {
						Syromex.CBS.ProductClient.CommIncreaseDataCollect ("Root_First", "Root");
					} else {
						Syromex.CBS.ProductClient.CommIncreaseDataCollect ("Root_First", "UnRoot");
					}
						break;
				}
				case DevicePlatform.iOS: {
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceOsUnique_iOS", Utils.ProcessCBSData (device.DeviceInfo.OSPlatform + "_" + device.DeviceInfo.OSVersion));
						break;
				}
				case DevicePlatform.Symbian: {
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceOsUnique_Symbian", Utils.ProcessCBSData (device.DeviceInfo.OSPlatform + "_" + device.DeviceInfo.OSVersion));
						break;
				}
				}
				
				string manufacturerAndModel = Utils.ProcessCBSData (device.DeviceInfo.Manufacturer + " " + device.DeviceInfo.Model);
				Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceTypeUnique", manufacturerAndModel.ToUpper ());
				
				Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceBrand", device.DeviceInfo.Manufacturer.ToUpper ());
				if (!string.IsNullOrEmpty (device.DeviceInfo.Carrier)) {
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceCarrier", device.DeviceInfo.Carrier.ToUpper ());
				}
				Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceScreenSize", string.Format ("{0}*{1}", device.DeviceInfo.ScreenSize.Width, device.DeviceInfo.ScreenSize.Height));
				// Total storage is the sum of the card, memory and external card totals, formatted
				// by GetFileSizeStr.
				Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("DeviceStorage", GetFileSizeStr(device.StorageInfos.Card.Total + device.StorageInfos.Memory.Total + device.StorageInfos.ExternalCard.Total));
				// These three checks send InnerSD, OutsideSD or both, and NoSD only when neither
				// card has a positive total.
				if (device.StorageInfos.Card.Total > 0) {
					Syromex.CBS.ProductClient.CommIncreaseDataCollect ("SDCard", "InnerSD");
				}
				if (device.StorageInfos.ExternalCard.Total > 0) {
					Syromex.CBS.ProductClient.CommIncreaseDataCollect ("SDCard", "OutsideSD");
				}
				if (device.StorageInfos.ExternalCard.Total <= 0 && device.StorageInfos.Card.Total <= 0) {
					Syromex.CBS.ProductClient.CommIncreaseDataCollect ("SDCard", "NoSD");
				}
				
				// The inner card total in whole GiB by integer division; for example,
				// 15,000,000,000 bytes divided by 1024 three times gives 13.
				Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect ("SDcardAmount", Utils.FormatNumbersRegion (device.StorageInfos.Card.Total / 1024 / 1024 / 1024, 2));
			}
		}
		
		private void OnConnectError()
		{
			using (new NSAutoreleasePool ())
			{
				var d = this.device;
				// Acts only when a device exists and is not online, so a late error after a
				// successful connect does not replace the Info page.
				if (d != null && d.Status != DeviceConnectionStatus.Online)
				{
					PhoneTransferTrace.Log("OnDeviceConnectError");
					
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("ConnectFailDevice",
				                                     (d.DeviceInfo.Manufacturer + "_" + d.DeviceInfo.Model)); //100_NONEMODEL
					
					ShowPage(ConnectionPageType.Error);
				}
			}
		}
		#region MobileConnect

		private void OnConnected(object sender, EventArgs e)
		{
			Console.WriteLine("OnConnected, device.DeviceInfo.Load...");
			
			// Blocks the thread raising Connected until the device info has loaded, so the
			// counters and the Info page use the loaded values.
			IAsyncTask loadTask = ((IMobileReadSync)device.DeviceInfo).Load(null, null);
			
			if (loadTask != null)
			{
				loadTask.WaitDone();
			}
			
			// If the device was cleared or went offline during the load, no counters are sent and
			// no Info page is shown.
			if (device != null && device.IsOnline)
			{
				CollectDevicePlatform();
				CBSDataCollectDeviceVersion();
				SafeOnConnected(sender, e);
			}
		}

		/// <summary>
		/// Runs on the calling thread; its UI updates are queued. Name and icon are refreshed from
		/// the loaded info before the Info page is shown and DeviceLoaded is raised.
		/// </summary>
		private void SafeOnConnected(object sender, EventArgs e)
		{
			LoadDeviceInfo();
			LoadDeviceImage();
			
			Console.WriteLine("SafeOnConnected will ShowPage {0}...", device.DeviceInfo.DisplayName);
			ShowPage(ConnectionPageType.Info);
			
			OnDeviceLoaded(e);
		}
		
		private void OnDisConnected(object sender, EventArgs e)
		{
			Console.WriteLine("OnDisConnected...");
			
			// Compares the sender with the current device, so events from any other device are
			// ignored.
			if (device != null && sender == device)
			{
				ShowPage(ConnectionPageType.Error);
				EventHandler handler = this.DeviceDisConnected;
				if (handler != null)
				{
					handler(this, e);
				}
			}
		}
		
		private void OnBeginConnect(object sender, EventArgs e)
		{
			Console.WriteLine("OnBeginConnect...");
			
			ShowPage(ConnectionPageType.Connecting);
		}
		
		private void OnEndConnected(object sender, EventArgs e)
		{
			// Holding the static lock while waiting synchronously for the main thread means one
			// controller's end-of-connect handling, including any modal prompt, delays that of
			// every other controller.
			lock (uiLock)
			{
				InvokeOnMainThread(() => {
					SafeOnEndConnected(sender, e);
				});
			}
		}
		
		private void SafeOnEndConnected(object sender, EventArgs e)
		{
			connectTask = null;
			Console.WriteLine("OnEndConnected...");
			// Nothing happens when there is no device, when DeviceManager reports that all devices
			// are closed, or when the device is already online.
			if (device != null && !DeviceManager.IsClosedAlldevice && device.Status != DeviceConnectionStatus.Online)
			{
				bool showGeneralError = true;
				switch (device.Status)
				{
					case DeviceConnectionStatus.Auth:
						switch (device.DeviceInfo.OSPlatform)
						{
							// The default label shares this branch, so any platform other than iOS
							// gets the Android authorization tip.
							case DevicePlatform.Android:
							default:
								Console.WriteLine("SafeOnEndConnected DeviceConnectionStatus.Auth Android");
								AndroidAuthorTip();
								// isReadySuccess is false unless OnDeviceReady's queued work set
								// it before this line; only in that case is the general error
								// skipped.
								showGeneralError = !isReadySuccess;
								break;
							case DevicePlatform.iOS:
								IOSAuthorizeTip();
								Console.WriteLine("SafeOnEndConnected DeviceConnectionStatus.Auth iOS");
								showGeneralError = !isReadySuccess;
								break;
						}
						
						if (showGeneralError)
						{
							OnConnectError();
						}
						break;
						
					case DeviceConnectionStatus.Password:
						IOSUnlockTip();
						Console.WriteLine("SafeOnEndConnected DeviceConnectionStatus.Password");
						showGeneralError = !isReadySuccess;
						
						if (showGeneralError)
						{
							OnConnectError();
						}
						break;
						
					case DeviceConnectionStatus.Sleep:
						if(transUI.ConnectWindow.AttachedSheet==null)
						{
							TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
								
							// The reconnect tip is shown when no sheet is attached, and the Error
							// page follows in every case.
							currSheetWindow = transUI.AndroidReconnectTipWindow;
							TransferUIUtil.SharedInstance().ShowModalWindow(transUI.AndroidReconnectTipWindow);
							currSheetWindow = null;
						}
						Console.WriteLine("SafeOnEndConnected DeviceConnectionStatus.Sleep");
						OnConnectError();
						break;
						//将不是以上状态的认为是错误
					default:
						OnConnectError();
						break;
				}
			}
		}
		
		/// <summary>
		/// If the authorization was not cancelled, a new connection attempt is queued; otherwise
		/// the Error page is shown.
		/// </summary>
		private void OnDeviceAuthed(object sender, CancelEventArgs e)
		{
			Console.WriteLine("OnDeviceAuthed...");
			
			if (!e.Cancel)
			{
				BeginInvokeOnMainThread(delegate {
					TryConnectDevice();
				});
			}
			else
			{
				OnConnectError();
			}
		}
		
		/// <summary>
		/// Callback of the WaitReady task started by a prompt. Any result other than Success does
		/// nothing, leaving the prompt open.
		/// </summary>
		private void OnDeviceReady(object sender, SyncCompletedEventArgs e)
		{
			waitTask = null;
			if (e.Result == SyncResult.Success)
			{
				BeginInvokeOnMainThread ( delegate {
					// close androidauthor and reconnect.
					if (currSheetWindow != null)
					{
						currSheetWindow.Close();
						currSheetWindow = null;
					}
					
					if (currAlert != null)
					{
						NSApplication.SharedApplication.EndSheet(currAlert.Window);
						NSApplication.SharedApplication.StopModal();
						currAlert = null;
					}
					
					isReadySuccess = true;
					TryConnectDevice();
				});
			}
		}
		
		private void OnDeviceInfoChanged(object sender, EventArgs e)
		{
			Console.WriteLine("SafeOnDeviceInfoChanged...");
			
			// Only the name is refreshed here; the icon is not reloaded.
			LoadDeviceInfo();
		}
		
		private void OnDeviceChanged(EventArgs e)
		{
			// LoadDevice runs before DeviceChanged is raised, so handlers already see currentPage
			// set to Connecting or Welcome.
			this.LoadDevice();
			
			EventHandler handler = this.DeviceChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		private void OnDeviceLoaded(EventArgs e)
		{
			Console.WriteLine("OnDeviceLoaded...");
			
			EventHandler handler = this.DeviceLoaded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Raised from OnStatItemLoaded once StatLoaded is true.
		/// </summary>
		private void OnDeviceStateLoad(EventArgs e)
		{
			EventHandler handler = this.DeviceStateLoaded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		private void stContact_CheckedChanged(object sender, EventArgs e)
		{

		}

		private void stContact_StatusChanged(object sender, EventArgs e)
		{
		}

		private void OnDeviceStatChanged(EventArgs e)
		{
			EventHandler handler = this.DeviceStatChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		private void OnSwitchAnotherDeviceClick(EventArgs e)
		{
			EventHandler handler = this.SwitchAnotherDeviceClick;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		#endregion
		
		private void btnReConnect_Click(object sender, EventArgs e)
		{
			// TryConnectDevice shows Connecting again itself unless the device is online or
			// already connecting.
			ShowPage(ConnectionPageType.Connecting);
			TryConnectDevice();
		}
		
		/// <summary>
		/// Cancels both the device's connection and the connect task. The task is read into a local
		/// first; it is not cleared here but in SafeOnEndConnected.
		/// </summary>
		public void CancelCurTask()
		{
			if (device != null)
			{
				device.CancelConnect();
			}
			var task = connectTask;
			if (task != null)
			{
				task.Cancel();
			}
		}
		
		private void AndroidAuthorTip()
		{
			// The previous wait is cancelled, then a new wait for Online starts before the modal
			// tip, so readiness during the tip can close it through OnDeviceReady. The wait runs
			// even when no tip is shown because a sheet is already attached.
			isReadySuccess = false;
			if (waitTask != null)
			{
				waitTask.Cancel();
				waitTask = null;
			}
			waitTask = device.WaitReady(WaitReadyState.Online,
				                        OnDeviceReady, null);
			if(transUI.ConnectWindow.AttachedSheet==null)
			{
				TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;				
				currSheetWindow = transUI.AndroidAuthorizeTipWindow;
				TransferUIUtil.SharedInstance().ShowModalWindow(transUI.AndroidAuthorizeTipWindow);
				currSheetWindow = null;
			}
		}
		
		/// <summary>
		/// Same order as AndroidAuthorTip, but with an alert sheet; currAlert is held during
		/// RunSheetModal so that OnDeviceReady or a device change can end it.
		/// </summary>
		private void IOSAuthorizeTip()
		{
			isReadySuccess = false;
			if (waitTask != null)
			{
				waitTask.Cancel();
				waitTask = null;
			}
			waitTask = device.WaitReady(WaitReadyState.Online, OnDeviceReady, null);

			if(transUI.ConnectWindow.AttachedSheet==null)
			{
				currAlert = transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_iOS7Authorization,device.DeviceInfo.DisplayName);				
				currAlert.RunSheetModal(transUI.ConnectWindow);
				currAlert = null;
			}
			
		}
		
		/// <summary>
		/// Same pattern as IOSAuthorizeTip, with the passcode alert.
		/// </summary>
		private void IOSUnlockTip()
		{
			isReadySuccess = false;
			if (waitTask != null)
			{
				waitTask.Cancel();
				waitTask = null;
			}
			waitTask = device.WaitReady(WaitReadyState.Online, OnDeviceReady, null);
			
			if(transUI.ConnectWindow.AttachedSheet==null)
			{
				currAlert = transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_iOSUnkeepPasscode,device.DeviceInfo.DisplayName);						 				
				currAlert.RunSheetModal(transUI.ConnectWindow);
				currAlert = null;
			}
		}

		/// <summary>
		/// First picks any device that is not skipped and has never been used, and records it.
		/// Otherwise it walks the used ids from oldest to newest, dropping ids whose device is
		/// gone, picks the first present device that is not skipped and moves its id to the end.
		/// For example, with used [A,B], devices A, B, C and A skipped, C is picked and used
		/// becomes [A,B,C]. Calling again with A skipped picks B and gives [A,C,B]. If nothing
		/// qualifies, Device is left unchanged.
		/// </summary>
		public void SwitchToAnotherDevice(IMobileDevice skipDevice1, IMobileDevice skipDevice2)
		{
			if (usedDeviceIds == null)
			{
				usedDeviceIds = new List<string>();
			}
			
			IMobileDevice[] devices = DeviceManager.Devices.ToArray();
			foreach (IMobileDevice d in devices)
			{
				string id = ((IDeviceNodeInfo)d.DeviceInfo).Id;
				if (d != skipDevice1 && d != skipDevice2 && !usedDeviceIds.Contains(id))
				{
					this.Device = d;
					usedDeviceIds.Add(id);
					return;
				}
			}
			// usedIndex follows the position in the live list and advances only for kept entries,
			// because Remove shifts later entries down. Ids stay unique since they are added only
			// when absent or right after removal.
			int usedIndex = 0;
			foreach (string id in usedDeviceIds.ToArray())
			{
				IMobileDevice d = FindDevice(id, devices);
				if (d != null)
				{
					if (d != skipDevice1 && d != skipDevice2)
					{
						this.Device = d;
						usedDeviceIds.RemoveAt(usedIndex);
						usedDeviceIds.Add(id);
						return;
					}
					usedIndex++;
				}
				else
				{
					usedDeviceIds.Remove(id);
				}
			}
		}

		/// <summary>
		/// Returns the first device whose node id equals id by ordinal comparison, or null when
		/// none matches.
		/// </summary>
		private static IMobileDevice FindDevice(string id, IMobileDevice[] devices)
		{
			foreach (IMobileDevice d in devices)
			{
				string d_id = ((IDeviceNodeInfo)d.DeviceInfo).Id;
				if (string.Equals(d_id, id))
				{
					return d;
				}
			}
			return null;
		}

		/// <summary>
		/// Picks the largest unit that fits and truncates by integer division; for example,
		/// 3,000,000,000 gives "2GB". Zero, negative values and sizes of 1 TiB or more return an
		/// empty string.
		/// </summary>
		private string GetFileSizeStr(long fileSize)
		{
			string sFileSize = string.Empty;
			if (fileSize > 0 && fileSize < 1024)
			{
				sFileSize =  string.Format("{0}B", fileSize);
			}
			else if (fileSize >= 1024 && fileSize < 1048576)//1M = 1048576
			{
				sFileSize = string.Format("{0}KB", fileSize / 1024);
			}
			else if (fileSize >= 1048576 && fileSize < 1073741824)//1G = 1024M
			{
				sFileSize =  string.Format("{0}MB", fileSize / 1048576);
			}
			else if (fileSize >= 1073741824 &&  fileSize < 1099511627776)//1T = 1024G
			{
				sFileSize =  string.Format("{0}GB", fileSize / 1073741824);
			}
			return sFileSize;
		}

	}
	
	
}
