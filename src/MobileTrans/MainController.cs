/*
 * Manages a two-phone transfer by keeping one ConnectController in the source role and one in the
 * destination role, filling them as phones are plugged in and pulled out, and enabling the copy
 * button once both are ready. USB callbacks store each phone's property dictionary by location ID
 * and report arrivals and removals to DeviceManager. DeviceManager's DeviceInserted and
 * DeviceRemoved events are handled on thread-pool threads, and UI updates are sent back with
 * InvokeOnMainThread. Source statistics are reloaded against the current destination whenever
 * either side changes. btnCopy_Click runs the registration or trial check and the optional wipe
 * confirmation, then hands both phones to a new TransferController. InitializeComponent must run
 * after the constructor and before any device event, because several handlers use transUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using MonoMac;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;
using MonoMac.CoreGraphics;


using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.Android;
using ZALRELIN.DeviceManagement;
using ZALRELIN.Configuration;
using ZALRELIN.USBDeviceNotifier;

using MobileTrans.UI;
using A;

namespace MobileTrans
{
	/// <summary>
	/// Derives from NSWindowDelegate so that DidEndSheet receives sheet-end notifications.
	/// </summary>
	public class MainController : NSWindowDelegate
	{
		/// <summary>
		/// ExchangeDevice swaps this reference with destDeviceControl, so which object sits in each
		/// field can change while the app runs.
		/// </summary>
		ConnectController sourceDeviceControl;
		ConnectController destDeviceControl;
		
		/// <summary>
		/// Set only when the trial sheet in btnCopy_Click returns 1, and cleared only by
		/// InitializeComponent.
		/// </summary>
		bool hasTryCopyInTrial;			// if try contents transfer has occured in Trial Version

		Transface transUI;
		USBNotifier usbNotifier;
		/// <summary>
		/// Replaced on each copy and set to null after a confirmed cancel, so null means there is
		/// no transfer to cancel.
		/// </summary>
		TransferController transferCtl;

		/// <summary>
		/// Becomes CleanBeforeTransfer only on non-trial runs (see GetTransferParam). It is reset
		/// to false on a swap and when the destination phone is removed, so a newly placed
		/// destination is never wiped without a fresh choice.
		/// </summary>
		bool bClearDestinationMobile;
		/// <summary>
		/// Read from DeviceManager.Devices rather than from the slots, so it counts phones that got
		/// no slot and can exceed two.
		/// </summary>
		int deviceInsertCount;
		
		// trial limit window
        NSWindow trialWnd;
		
		/// <summary>
		/// Initialize must run before the subscriptions below because it creates both controllers.
		/// The destination controller gets no DeviceStatChanged handler, since UpdateCopyStatus
		/// only reads source statistics.
		/// </summary>
		public MainController ()
		{
			deviceInsertCount = 0;
			Console.WriteLine("MainController initialize...");
			Initialize();

			sourceDeviceControl.DeviceChanged += OnSourceDeviceChanged;
			sourceDeviceControl.DeviceLoaded += OnSourceDeviceLoaded;
			sourceDeviceControl.DeviceDisConnected += OnSourceDeviceDisConnected;
			sourceDeviceControl.DeviceStatChanged += OnSourceDeviceStatChanged;
			sourceDeviceControl.SwitchAnotherDeviceClick += OnSwitchDeviceClick;
			sourceDeviceControl.DeviceStateLoaded += OnDeviceContentsLoaded;

			destDeviceControl.DeviceChanged += OnDestDeviceChanged;
			destDeviceControl.DeviceLoaded += OnDestDeviceLoaded;
			destDeviceControl.DeviceDisConnected += OnDestDeviceDisConnected;
			destDeviceControl.SwitchAnotherDeviceClick += OnSwitchDeviceClick;
			destDeviceControl.DeviceStateLoaded += OnDeviceContentsLoaded;
			
		}

		public bool HasTryCopyInTrial
        {
			get{ return hasTryCopyInTrial;}
        }
		
		/// <summary>
		/// These role tags are set again in ExchangeDevice after the two controllers trade places.
		/// </summary>
		private void Initialize ()
		{
			sourceDeviceControl = new ConnectController();
			destDeviceControl = new ConnectController();
			
			sourceDeviceControl.deviceType = DeviceTypes.Source;
			destDeviceControl.deviceType = DeviceTypes.Destination;
		}

		/// <summary>
		/// transUI is handed to both controllers before DeviceManager is subscribed and the USB
		/// notifier starts, so no device callback sees a missing UI. Every listed window's
		/// WillClose goes to ModalWindowWillClose, where closing ConnectWindow ends the
		/// application.
		/// </summary>
		public void InitializeComponent(MobileTrans.UI.Transface ui)
		{
			Console.WriteLine("MainController IinitializeComponent...");
			transUI = ui;

			sourceDeviceControl.transUI = transUI;
			destDeviceControl.transUI = transUI;
			
			hasTryCopyInTrial = false;

			DeviceManager.DeviceInserted += OnDeviceInserted;
			DeviceManager.DeviceRemoved += OnDeviceRemoved;
            
		    usbNotifier = new USBNotifier();
            usbNotifier.SetUSBNotifierConnectCallback(usbNotifierConnectCallback);
            usbNotifier.SetUSBNotifierDisConnectCallback(usbNotifierDisConnectCallback);
            
            usbNotifier.StartListen();

			transUI.AndroidAuthorizeTipWindow.WillClose += ModalWindowWillClose;
            transUI.USBDebugTipWindow.WillClose += ModalWindowWillClose;
            transUI.AndroidRecommendationWindow.WillClose += ModalWindowWillClose;
            transUI.iOSRecommendationWindow.WillClose += ModalWindowWillClose;
            transUI.AndroidReconnectTipWindow.WillClose += ModalWindowWillClose;
            transUI.ConnectWindow.WillClose += ModalWindowWillClose;
		}
		
		// Convert NSDictionary into Dictionary<string, object>
		public Dictionary<string, object> getDictionaryFromNSDictionary(NSDictionary usbDeviceInfo)
		{
			// Flattens a USB property dictionary, recursing once per level under
			// "DeviceInterface". That key's array of dictionaries becomes a List of converted
			// dictionaries. NSNumber values become their StringValue (for example 42 gives "42")
			// and every other value becomes its ToString text. Keys whose text is empty, or whose
			// ToString throws NullReferenceException, are skipped. For duplicate key text, the
			// first entry wins.
			Dictionary<string, object> dics = new Dictionary<string, object>();
			foreach (NSObject key in usbDeviceInfo.Keys)
			{
				string strKey = string.Empty;
				try
				{
					strKey = key.ToString();
				}
				catch (NullReferenceException)
				{
					continue;
				}

				if (string.IsNullOrEmpty(strKey))
				{
					continue;
				}

				if (strKey.CompareTo("DeviceInterface") == 0)
				{
					NSArray infArray = (NSArray)usbDeviceInfo.ValueForKey(new NSString("DeviceInterface"));
					NSDictionary[] infDict = NSArray.FromArray<NSDictionary>(infArray);
					List<Dictionary<string, object>> infList = new List<Dictionary<string, object>>();
					
					foreach (NSDictionary dict in infDict)
					{
						Dictionary<string, object> infDic = getDictionaryFromNSDictionary(dict);
						infList.Add(infDic);
					}
					
					if (!dics.ContainsKey(strKey))
					{
						dics.Add(strKey, infList);
					}
				}
				else
				{
					NSObject objValue = usbDeviceInfo.ObjectForKey(key);
					object value = null;
					Class cls = new Class(objValue.ClassHandle);
					string clsName = cls.Name;
					
					// The class name must match "NSNumber" exactly to take the StringValue path;
					// every other class goes through ToString.
					if (new Class(objValue.ClassHandle).Name.CompareTo("NSNumber") == 0)
					{
						NSNumber atom = (NSNumber)objValue;
						value = atom.StringValue;
					}
					else
					{
						value = usbDeviceInfo.ObjectForKey(key).ToString() ;
					}
					
					if (!dics.ContainsKey(strKey))
					{
						dics.Add(strKey, value);
					}
				}
			}
			
			return dics;
		}
		
		public void usbNotifierConnectCallback(NSDictionary usbDeviceInfo)
		{
            // Starts the iOS listener on every USB arrival, whatever the phone's platform.
            IOSDeviceManager dm = IOSDeviceManager.GetInstance();
            
            dm.StartListen();
            
            // The five keys are read with ToString, and idVendor and idProduct then go through
            // int.Parse, so they must be decimal text or the parse throws.
            string locationId = usbDeviceInfo.ValueForKey(new NSString("locationID")).ToString();
            string productName = usbDeviceInfo.ValueForKey(new NSString("USB Product Name")).ToString();
            string serialNumber = usbDeviceInfo.ValueForKey(new NSString("USB Serial Number")).ToString();
            string productID = usbDeviceInfo.ValueForKey(new NSString("idProduct")).ToString();
            string productVendor = usbDeviceInfo.ValueForKey(new NSString("idVendor")).ToString();

            Dictionary<string, object> strs = getDictionaryFromNSDictionary(usbDeviceInfo);

		    // A phone re-plugged at the same location ID replaces its earlier entry, so
		    // allDeviceInfoDic holds one dictionary per location.
		    if (DeviceHelper.allDeviceInfoDic.ContainsKey(locationId))
			{
			    DeviceHelper.allDeviceInfoDic.Remove(locationId);
			}
            DeviceHelper.allDeviceInfoDic.Add(locationId, strs);

			// The final true marks an arrival; the removal callback passes the same values with
			// false.
			DeviceManager.OnDeviceArrival(locationId, "null", int.Parse(productVendor), int.Parse(productID), serialNumber, true);

			Console.Write("device:" + productName + " insert \n");
		}
		
		public void usbNotifierDisConnectCallback(NSDictionary usbDeviceInfo)
		{
			// Does not touch allDeviceInfoDic, so a removed phone's entry stays until the next
			// arrival at that location replaces it.
			string locationId = usbDeviceInfo.ValueForKey(new NSString("locationID")).ToString();
			string productName = usbDeviceInfo.ValueForKey(new NSString("USB Product Name")).ToString();
			string serialNumber = usbDeviceInfo.ValueForKey(new NSString("USB Serial Number")).ToString();
			string productID = usbDeviceInfo.ValueForKey(new NSString("idProduct")).ToString();
		    string productVendor = usbDeviceInfo.ValueForKey(new NSString("idVendor")).ToString();
			
			DeviceManager.OnDeviceArrival(locationId, "null", int.Parse(productVendor), int.Parse(productID), serialNumber, false);
			
			Console.Write("device:" + productName + " remove \n");
		}

		// event notification before other iTunes instance quitting
		private void iTunesAppUtils_Quitting(object sender, EventArgs e)
		{
			// Forces the source statistics to reload against the current destination.
			LoadStatisticsInfo(true);
		}
		
		private void OnDeviceInserted(IMobileDevice device)
		{
			Console.WriteLine("OnDeviceInserted... " + device.DeviceInfo.SerialNumber);
			// Phones already in a slot are ignored. The slot work moves to the thread pool so this
			// handler returns immediately.
			if (device == destDeviceControl.Device || device == sourceDeviceControl.Device)
				return;
			ThreadPool.QueueUserWorkItem(new WaitCallback(SafeDeviceInserted), device);
		}

		private void OnDeviceRemoved(IMobileDevice device)
		{
			Console.WriteLine("OnDeviceRemoved...");
			// Removal always goes to the thread pool. Only SafeDeviceRemoved decides whether the
			// phone held a slot.
			ThreadPool.QueueUserWorkItem(new WaitCallback(SafeDeviceRemoved), device);
		}

		private void SafeDeviceInserted(object state)
		{
			IMobileDevice device = state as IMobileDevice;
			// Checked again because the slots may have changed between queuing and running.
			if (device == destDeviceControl.Device || device == sourceDeviceControl.Device)
				return;
			// The catch swallows any exception, so a failed placement leaves the slots and the UI
			// count as they were.
			try
			{
				Console.WriteLine("SafeDeviceInserted... " + device.DeviceInfo.SerialNumber);
				
				// The destination slot fills first and the source slot second. A third device gets
				// neither slot but still counts toward the connected total shown in the UI. Phones
				// plugged together are placed one at a time.
				lock (this)
				if (destDeviceControl.Device == null)
				{
					destDeviceControl.Device = device;
				}
				else if (sourceDeviceControl.Device == null)
				{
					sourceDeviceControl.Device = device;					
				}

				// With three phones attached this gives 3 even though only two slots exist.
				deviceInsertCount = DeviceManager.Devices.Count;
				Console.WriteLine("after Inserted device count = {0}", deviceInsertCount);
				
				// Copied to a local so the main-thread lambda shows the count read here, even if
				// the field changes before the lambda runs.
				int count = deviceInsertCount;
				InvokeOnMainThread(() => {
					if (transUI != null)
		            {
						transUI.ChangeMobieConnectCount(count);
						transUI.ChangeFlipEnabled(count > 0);
		            }
				});
			}
			catch (Exception)
			{
			}
		}

		private void SafeDeviceRemoved(object state)
		{
			IMobileDevice device = state as IMobileDevice;
			Console.WriteLine("SafeDeviceRemoved...");
			
			try
			{
				// A phone holds at most one slot, so only the first match is cleared.
				if (sourceDeviceControl.Device == device)
				{
					sourceDeviceControl.Device = null;
				}else if (destDeviceControl.Device == device)
				{
					destDeviceControl.Device = null;
					
					// Clearing the destination also turns the wipe option off, so the phone that
					// next fills this slot needs a new choice.
					bClearDestinationMobile = false;
					InvokeOnMainThread(() => {
						transUI.ChangeDestinationClearState(false);
					});
				}
			
				deviceInsertCount = DeviceManager.Devices.Count;
				
				// Refills any emptied slot from the phones still attached, using the rules in
				// AutoHostDevices.
				AutoHostDevices();
				
				int count = deviceInsertCount;
				InvokeOnMainThread(() => {
					if (transUI != null)
		            {
						transUI.ChangeMobieConnectCount(count);
						transUI.ChangeFlipEnabled(count > 0);
		            }
				});
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Places attached phones whose platform is known into empty slots. The destination is
		/// filled first while its page is Startup, except that an iOS phone is held back for the
		/// source while the source is empty. Trace with both slots empty, both pages Startup, and
		/// devices [iPhone, Android]: the iPhone skips the destination and goes to the source; the
		/// Android then fills the destination. With more than two phones, each phone this pass does
		/// not put into the source is logged as "ThirdDevice", including one already in a slot.
		/// </summary>
		public void AutoHostDevices()
		{
			IMobileDevice[] devices = DeviceManager.Devices.ToArray();
			
			bool hasThirdDevice = devices.Length > 2;
			
			// mobilecount, only normal device
			int mobilecount=0;
			
			foreach (IMobileDevice device in devices)
			{
				if(device.DeviceInfo.OSPlatform != DevicePlatform.Unknown)
				{
					mobilecount++;
					if (destDeviceControl.CurrentPage == ConnectionPageType.Startup)
					{
						// when destination device's page is Startup, we set destination device with 
						// the normal device, if possible.
						var bSourceAppleDevice = (sourceDeviceControl.Device == null) && (device.DeviceInfo.OSPlatform == DevicePlatform.iOS);					
					    if (!bSourceAppleDevice && sourceDeviceControl.Device != device && destDeviceControl.Device == null)
					    {
						    destDeviceControl.Device = device;
						    continue;
					    }
					}

					// when source device's page is Startup also, here we set the right source device
					if (sourceDeviceControl.CurrentPage == ConnectionPageType.Startup && destDeviceControl.Device != device && sourceDeviceControl.Device == null)
				    {
					    sourceDeviceControl.Device = device;
				    }
				    else if (hasThirdDevice)
				    {
					    Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("ThirdDevice",device.DeviceInfo.Manufacturer + "_" + device.DeviceInfo.Model);
				    }
				}
			}
		}
		
		#region Source & Destination device event handle, and do common work 
		
		/// <summary>
		/// The source controller computes its statistics with the destination phone as the target.
		/// forceReload is true for explicit refreshes and false on device events.
		/// </summary>
		private void LoadStatisticsInfo(bool forceReload)
		{
			sourceDeviceControl.LoadStatisticsInfo(destDeviceControl.Device, forceReload);
		}

		private void ResetStatisticsInfo()
		{
			sourceDeviceControl.ResetStatisticsInfo();
		}

		/// <summary>
		/// The copy button is enabled only when source statistics are loaded, both controllers show
		/// their Info page, and at least one content type is selected. HaveCopy is read only once
		/// the other three conditions hold.
		/// </summary>
		private void UpdateCopyStatus()
		{
			bool ready = sourceDeviceControl.StatLoaded &&
                         sourceDeviceControl.CurrentPage == ConnectionPageType.Info &&
                         destDeviceControl.CurrentPage == ConnectionPageType.Info;
			
			if (ready)
			{
                bool hasSelection = sourceDeviceControl.HaveCopy;
				ready &= hasSelection;
			}

			if (transUI != null)
			{
				transUI.ChangeStartCopyEnabled(ready);
			}
		}

		private void OnSourceDeviceChanged(object sender, EventArgs e)
		{
			// Runs on the raising thread without InvokeOnMainThread. It resets statistics only
			// when the source slot has been emptied.
			if (sourceDeviceControl.Device == null)
			{
				ResetStatisticsInfo();
			}
		}

		/// <summary>
		/// Source and destination events can be raised from the thread-pool work in
		/// SafeDeviceInserted and SafeDeviceRemoved, so these handlers move their UI work to the
		/// main thread.
		/// </summary>
		private void OnSourceDeviceLoaded(object sender, EventArgs e)
		{
			InvokeOnMainThread(() => {
				LoadStatisticsInfo(false);
				UpdateCopyStatus();
			});
		}

		private void OnSourceDeviceDisConnected(object sender, EventArgs e)
		{
			InvokeOnMainThread(() => {
				ResetStatisticsInfo();
				UpdateCopyStatus();
			});
		}

		private void OnSourceDeviceStatChanged(object sender, EventArgs e)
		{
			InvokeOnMainThread(() => {
				UpdateCopyStatus();
			});
		}

		private void OnDestDeviceLoaded(object sender, EventArgs e)
		{
			InvokeOnMainThread(() => {
				LoadStatisticsInfo(false);
				UpdateCopyStatus();
			});
		}

		private void OnDestDeviceDisConnected(object sender, EventArgs e)
		{
			// Unlike the source case, statistics are not reset here; only the copy button state is
			// re-evaluated.
			InvokeOnMainThread(() => {
				UpdateCopyStatus();
			});
		}

		private void OnDestDeviceChanged(object sender, EventArgs e)
		{
			// Source statistics are computed against the destination, so a new destination forces
			// a reload.
			InvokeOnMainThread(() => {
				LoadStatisticsInfo(false);
				UpdateCopyStatus();
			});
		}

		private void OnDeviceContentsLoaded(object sender, EventArgs e)
		{
			InvokeOnMainThread(() => {
				UpdateCopyStatus();
			});
		}

		#endregion Source & Destination device event handle

		#region UI_Operate

		/// <summary>
		/// Swaps the roles, then moves the role-specific handlers so each event reaches the handler
		/// for the controller's new role. DeviceStateLoaded is left alone because both roles share
		/// OnDeviceContentsLoaded. Only the new source gets DeviceStatChanged. The wipe option is
		/// cleared because the destination is now a different phone.
		/// </summary>
		private void ExchangeDevice()
		{
			Console.WriteLine("ExchangeDevice...");
			ConnectController oldSrcController = sourceDeviceControl;
			ConnectController oldDestController = destDeviceControl;
			sourceDeviceControl = oldDestController;
			destDeviceControl = oldSrcController;
			
			//remove old source controller
			oldSrcController.DeviceChanged -= OnSourceDeviceChanged;
			oldSrcController.DeviceLoaded -= OnSourceDeviceLoaded;
			oldSrcController.DeviceDisConnected -= OnSourceDeviceDisConnected;
			oldSrcController.DeviceStatChanged -= OnSourceDeviceStatChanged;
			oldSrcController.SwitchAnotherDeviceClick -= OnSwitchDeviceClick;
			//add new source controller
			sourceDeviceControl.DeviceChanged += OnSourceDeviceChanged;
			sourceDeviceControl.DeviceLoaded += OnSourceDeviceLoaded;
			sourceDeviceControl.DeviceDisConnected += OnSourceDeviceDisConnected;
			sourceDeviceControl.DeviceStatChanged += OnSourceDeviceStatChanged;
			sourceDeviceControl.SwitchAnotherDeviceClick += OnSwitchDeviceClick;
			
			//remove old destination controller
			oldDestController.DeviceChanged -= OnDestDeviceChanged;
			oldDestController.DeviceLoaded -= OnDestDeviceLoaded;
			oldDestController.DeviceDisConnected -= OnDestDeviceDisConnected;
			oldDestController.SwitchAnotherDeviceClick -= OnSwitchDeviceClick;
			//add new destination controller
			destDeviceControl.DeviceChanged += OnDestDeviceChanged;
			destDeviceControl.DeviceLoaded += OnDestDeviceLoaded;
			destDeviceControl.DeviceDisConnected += OnDestDeviceDisConnected;
			destDeviceControl.SwitchAnotherDeviceClick += OnSwitchDeviceClick;
			
			//update device type
			sourceDeviceControl.deviceType = DeviceTypes.Source;
			destDeviceControl.deviceType = DeviceTypes.Destination;
			
			//refresh ui
			sourceDeviceControl.RefreshUI();
			destDeviceControl.RefreshUI();
			
			LoadStatisticsInfo(false);
			UpdateCopyStatus();
			
			bClearDestinationMobile = false;
			transUI.ChangeDestinationClearState(bClearDestinationMobile);
		}
		
		/// <summary>
		/// Turning the option on with content selected shows a sheet listing that content, and only
		/// a result of 1 enables it. Turning it on with nothing selected skips the sheet, and
		/// turning it off never prompts. The sheet path reads the destination's DisplayName, so it
		/// expects a destination phone.
		/// </summary>
		public void SetClearDestination(bool bClear)
		{
			bool newClear = false;
			
			if (bClear)
			{
				NSArray contents = GetSelectedContent();
				if (contents.Count > 0)
				{	
					string deviceName = destDeviceControl.Device.DeviceInfo.DisplayName;
					NSAlert alert = transUI.ClearDataAlert(contents, deviceName);

					int result = alert.RunSheetModal(transUI.ConnectWindow);
					if (result == 1)
					{
						newClear = true;
					}
				}
				else
				{
					newClear = bClear;
				}
			}
			
			bClearDestinationMobile = newClear;
			transUI.ChangeDestinationClearState(newClear);
		}
		
		public void btnExchange_Click(object sender, EventArgs e)
		{
			ExchangeDevice();
		}
		
		/// <summary>
		/// Retries the connection on the controller that currently holds the given role.
		/// </summary>
		public void ReConnectDevice(DeviceTypes type)
		{
			if (type == DeviceTypes.Destination)
			{
				destDeviceControl.TryConnectDevice();
			}
			else
			{
				sourceDeviceControl.TryConnectDevice();
			}
		}

		public void CancelConnectDevice(DeviceTypes type)
        {
			if (type == DeviceTypes.Destination)
			{
				destDeviceControl.CancelCurTask();
			}
			else
			{
				sourceDeviceControl.CancelCurTask();
			}
		}
		
		/// <summary>
		/// Ignored while the source slot is empty; otherwise the copy button is re-evaluated after
		/// the change.
		/// </summary>
		public void SetTransContentEnabled(TransferContent content, bool enabled)
        {
			if (sourceDeviceControl != null && sourceDeviceControl.Device != null)
			{
				sourceDeviceControl.SetTransferContentChecked(content, enabled);
				UpdateCopyStatus();
			}
		}
		
		public MobileSystemType GetDeviceType(MobileIdentifier nMobileID)
		{
			// Stays Unknown when the requested slot is empty, has no DeviceInfo, or holds a
			// platform other than iOS or Android.
			MobileSystemType result = MobileSystemType.kMobileSystemType_Unknown;
			
			if (nMobileID == MobileIdentifier.kMobileIdentifier_Target && destDeviceControl.Device != null
				&& destDeviceControl.Device.DeviceInfo != null)
            {	
			    if (destDeviceControl.Device.DeviceInfo.OSPlatform == DevicePlatform.iOS)
			    {
				    result = MobileSystemType.kMobileSystemType_iOS;
                }
				else if (destDeviceControl.Device.DeviceInfo.OSPlatform == DevicePlatform.Android)
				{
					result = MobileSystemType.kMobileSystemType_Android;
                }
            }
			else if (nMobileID == MobileIdentifier.kMobileIdentifier_Source && sourceDeviceControl.Device != null
				&& sourceDeviceControl.Device.DeviceInfo != null)
            {
				if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == DevicePlatform.iOS)
			    {
				    result = MobileSystemType.kMobileSystemType_iOS;
                }
				else if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == DevicePlatform.Android)
				{
					result = MobileSystemType.kMobileSystemType_Android;
                }
			}
			
			return result;
		}

		public void ForceReloadDevice()
		{
			// A forced reload needs both phones, since the statistics are computed
			// source-against-destination.
			if (sourceDeviceControl.Device != null && destDeviceControl.Device != null)
			{
				LoadStatisticsInfo(true);
			}
		}
		
		#endregion UI_Operate
		
		#region Do_Copy
		
		TransferParam GetTransferParam(bool isTrialVersion)
		{
			TransferParam param = sourceDeviceControl.GetTransferParam();
			// A trial run never wipes the destination. For example, a registered user with the
			// option on gets true, while a trial copy gets false even with the option on.
			param.CleanBeforeTransfer = isTrialVersion ? false : bClearDestinationMobile;
			return param;
		}
		
		private int ShowConfirmInfo()
		{
			string sourceName = string.Empty;
			string targetName = string.Empty;
			
			// An empty slot gives an empty name in the confirmation rather than an exception.
			if (sourceDeviceControl.Device != null)
			{
				sourceName = sourceDeviceControl.Device.DeviceInfo.DisplayName;
			}
			
			if (destDeviceControl.Device != null)
			{
				targetName = destDeviceControl.Device.DeviceInfo.DisplayName;
			}
			
			NSAlert alert = transUI.ConfirmContentAlert(sourceName, targetName);
			return alert.RunSheetModal(transUI.ConnectWindow);
		}
		
		#endregion Do_Copy Content
		
		public void btnCopy_Click(object sender, EventArgs e)
		{
	        // Usage data is recorded before any check, so it is sent even when the copy is then
	        // abandoned.
	        CBSDataCollectTransInfo();

			bool isRegistered = true;
			bool isRegOrTrialUesd = true;
	        
			int limitCopyCount = Int32.MaxValue;
			
			AppDelegate app = NSApplication.SharedApplication.Delegate as AppDelegate;
			app.SetRegisterPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_StartCopy);
			app.SetBuyPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_StartCopy);
			
			isRegistered = app.IsRegistered();
			isRegOrTrialUesd = false;
			if (!isRegistered)
            {
				// For an unregistered app, the limit becomes the number of names shown in the
				// trial sheet: up to five, or zero when the source cannot copy contacts.
				NSArray srcContactList = GetTrialContacts(sourceDeviceControl.Device, sourceDeviceControl.CanCopyContacts);
                limitCopyCount = (int)srcContactList.Count;
				transUI.InitializeTrialLimit(srcContactList);

                trialWnd = transUI.TrialLimitWindow;
				trialWnd.WillClose += ModalWindowWillClose;
                TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
				int code = TransferUIUtil.SharedInstance().ShowWindowSheetForrespond(trialWnd);
			    // Result 1 means a trial copy. Any other result re-checks registration, because
			    // the user may have registered from the sheet, which lifts the limit.
			    if (code == 1)
				{						
					hasTryCopyInTrial = true;
					isRegOrTrialUesd = true;												
				}else
			    {
				    isRegistered = app.IsRegistered();
				    //最多copy5个
				    limitCopyCount = isRegistered ? Int32.MaxValue : limitCopyCount;
			    }
                trialWnd = null;
			}

			// The selection is checked only after the trial sheet, so an unregistered user can see
			// the sheet and then stop here.
			if (!sourceDeviceControl.HaveCopy)
			{
				Console.WriteLine("source device does not have copy contents selected!");
				return;
			}
			
			// Continues only for a registered app or an accepted trial; otherwise the method does
			// nothing further.
			if (isRegistered || isRegOrTrialUesd)
			{			
				int dialogRet = 1;
				// The wipe confirmation appears only when the option is on; otherwise dialogRet
				// stays 1 and the copy proceeds.
				if (bClearDestinationMobile)
				{
					dialogRet = ShowConfirmInfo();					
				};				
				
				if (dialogRet == 1)
				{
					if (transferCtl != null)
						transferCtl = null;
					
					transferCtl = new TransferController(destDeviceControl.Device,
						sourceDeviceControl.Device, GetTransferParam(isRegOrTrialUesd), limitCopyCount, transUI);

					int ret = transferCtl.StartTransfer();
					// A StartTransfer result of 1 leads to the follow-up step. The destination's
					// platform picks the recommendation first and the source's only when the
					// destination's is neither iOS nor Android.
					if(ret == 1){
						IMobileDevice sourceDevice = sourceDeviceControl.Device;
				    	IMobileDevice destDevice = destDeviceControl.Device;      
					    
			            if(sourceDevice != null && destDevice != null)
			            {	
							RecommendType recType =	RecommendType.None;
							
							DevicePlatform srcOSType = sourceDevice.DeviceInfo.OSPlatform;
							DevicePlatform dstOSType = destDevice.DeviceInfo.OSPlatform;
						    if(dstOSType == DevicePlatform.iOS)
			            	{
							    recType	= RecommendType.iOS;
			            	}else if(dstOSType == DevicePlatform.Android)
			            	{
							    recType	= RecommendType.Android;
							}else if(srcOSType == DevicePlatform.iOS)
			            	{
							    recType	= RecommendType.iOS;
			            	}else if(srcOSType == DevicePlatform.Android)
							{
							    recType	= RecommendType.Android;
							}

				            // Unregistered users always get the registration sheet at the
				            // end-of-copy place, even with no recommendation. Registered users see
				            // the recommendation window instead.
				            if(!isRegistered || recType != RecommendType.None)
							{			
								if(!isRegistered)
								{
									app.SetRegisterPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_EndCopy);
									app.SetBuyPlace(FunctionOrderFrontPlace.kFunctionOrderFrontPlace_EndCopy);
									app.Register.ShowRegisterSheet(transUI.ConnectWindow);
				                }else
				            	{
					            	ShowRecommondWindow(recType);
					            }				  
				            }
			            	
			           	}
				    }
				}
			}
		}

        public void StopTransfer()
        {
			// While working, the UI shows WillCancel and a modal confirmation is shown. A result
			// of 1 cancels only if the transfer has not completed meanwhile; otherwise the UI
			// returns to Normal. With no transfer running, the transfer window is simply closed.
			if (transferCtl != null && transferCtl.CurrentState == TransferWorkState.Working)
			{
				transUI.SetTranferState(TransferState.kTransferState_WillCancel);
				NSAlert alert = transUI.CommonAlert(TransferAlertID.kTransferAlertID_ComfirmCancelTransfer);
				int result = alert.RunModal();
				if (result == 1 && transferCtl.CurrentState != TransferWorkState.Completed)
				{
					transUI.SetTranferState(TransferState.kTransferState_Canceling);
					transferCtl.CancelTransfer();
					transferCtl = null; 
				}
				else
				{
					transUI.SetTranferState(TransferState.kTransferState_Normal);
				}
			}
			else
			{
			    transUI.TransferWindow.Close();	
			}
		}

		public void ShowTrialRegistWindow (NSWindow registWnd)
        {
            // Blocks until the registration window's modal run ends. If registration succeeded
            // while the trial sheet was open, closing it fires ModalWindowWillClose, which ends
            // that sheet and lets btnCopy_Click continue.
            NSApplication.SharedApplication.RunModalForWindow(registWnd);
			AppDelegate app = NSApplication.SharedApplication.Delegate as AppDelegate;
			// The user has registered the software.
			if (trialWnd != null && app.IsRegistered ())
            {
				// emulate the close button clicked for trial limit window.
				trialWnd.Close ();
			}
		}
		
		
		private void ShowRecommondWindow(RecommendType rcType)
		{
			// None shows nothing; Android and iOS each show their own window attached to
			// ConnectWindow.
			if (rcType == RecommendType.None)
            {
				return;
            }

			NSWindow recommendWinRaw = null;
			if(rcType == RecommendType.Android)
            {
				recommendWinRaw = transUI.AndroidRecommendationWindow;
            }else if(rcType == RecommendType.iOS)
			{
				recommendWinRaw = transUI.iOSRecommendationWindow;
			}
			if(recommendWinRaw != null)
            {
				TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
				TransferUIUtil.SharedInstance().ShowWindowSelector(recommendWinRaw);
            }
		}

	    // CBS Data Collect
	    private void  CBSDataCollectTransInfo()
	    {
		    // Records the platform pair and the display-name pair with Clear or UnClear, then the
		    // source controller's own data. A given source and destination pair, by PSN, is
		    // counted under "TransferTimes" only once, with TransferUtils.GetMacOSXSerialNumber()
		    // for an unregistered app and app.RegEmmail() otherwise, and is then saved so repeats
		    // are skipped.
		    IMobileDevice sourceDevice = sourceDeviceControl.Device;
		    IMobileDevice destDevice = destDeviceControl.Device;

		    if(sourceDevice != null && destDevice != null)
		    {
			    string sourceStandard =sourceDevice.DeviceInfo.OSPlatform.ToString();
			    string destStandard = destDevice.DeviceInfo.OSPlatform.ToString();
			    Syromex.CBS.ProductClient.CommIncreaseDataCollect("TransOS", string.Format("{0}_{1}", sourceStandard, destStandard));

			    string srcModel = sourceDevice.DeviceInfo.DisplayName;
			    string dstModel = destDevice.DeviceInfo.DisplayName;

			    string srcDstModels = string.Format("{0}_{1}_{2}", srcModel, dstModel, !bClearDestinationMobile ? "UnClear" : "Clear");
			    Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("ClearPhone", srcDstModels);
			
			    sourceDeviceControl.CBSDataCollectTransInfo();

			    if (!ZalrelinConfig.AppConfig.PhoneTransfer.IsPhoneTransfered(sourceDevice.DeviceInfo.PSN,destDevice.DeviceInfo.PSN))
			    {
					var app = (AppDelegate)NSApplication.SharedApplication.Delegate;
					Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("TransferTimes",!app.IsRegistered()? TransferUtils.GetMacOSXSerialNumber():app.RegEmmail());
				    ZalrelinConfig.AppConfig.PhoneTransfer.SaveTransferedHistory(sourceDevice.DeviceInfo.PSN,destDevice.DeviceInfo.PSN);
			    }
		    }
	    }
		
		// Get the limited contacts to transfer
		// current limit is 5 for trial version
		private NSArray GetTrialContacts(IMobileDevice device, bool CanCopy)
		{
			// Blocks the calling thread on WaitDone while contacts are still unloaded. It returns
			// at most five names, or none when CanCopy is false. For example, 3 contacts give 3
			// names and 12 give 5. A device with no ContactManager gives an empty array.
			NSMutableArray trialArray = new NSMutableArray();
			if (device.ContactManager == null)
			{
				return trialArray;
			}
			
			IAsyncTask task;
			if (device.ContactManager.SyncState != SyncState.Loaded)
			{
				task = device.ContactManager.Load(null, null);
				task.WaitDone();
			}

			int limitCount = CanCopy ? 5 : 0;
			int contactCount = (device.ContactManager.Contacts.Count < limitCount) ? device.ContactManager.Contacts.Count : limitCount;
			for(int n=0; n<contactCount; n++)
			{
				trialArray.Add(new NSString(device.ContactManager.Contacts[n].FullName));
			}
			
			return trialArray;
		}
		
		private NSArray GetSelectedContent()
		{
			// Returns each selected content type as its TransferContent integer in text form,
			// always in the order below, for the wipe confirmation alert.
			TransferParam param  = GetTransferParam(false);
			NSMutableArray contents = new NSMutableArray();
			if (param.AppNeedTransfer)
			{
				contents.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Application)));
			}
			
			if (param.CallLogNeedTransfer)
			{
				contents.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Calllog)));
			}
			
			if (param.ContactNeedTransfer)
			{
				contents.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Contacts)));
			}
			
			if (param.MusicNeedTransfer)
			{
				contents.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Music)));
			}
			
			if (param.PhotoNeedTransfer)
			{
				contents.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Picture)));
			}
			
			if (param.SMSNeedTransfer)
			{
				contents.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_SMS)));
			}
			
			if (param.VideoNeedTransfer)
			{				
				contents.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Video)));				
			}
			
			return contents;
		}

		public void lbMorethanTwoPhone_DoubleClick (object sender, EventArgs e)
        {
			// Acts as if the destination controller had asked to switch phones.
			OnSwitchDeviceClick (destDeviceControl, e);
        }

		private void OnSwitchDeviceClick (object sender, EventArgs e)
        {
			// Switching needs a third phone to switch to. sender is cast to ConnectController, so
			// only controllers may raise this event.
			var devicesCount = DeviceManager.Devices.Count;
			if(devicesCount > 2){
				ConnectController item = (ConnectController)sender;
				item.SwitchToAnotherDevice(sourceDeviceControl.Device,destDeviceControl.Device); 
			}
        }

		private void miRefreshContent_Click (object sender, EventArgs e)
        {
			LoadStatisticsInfo (true);
        }

		private bool isUnknownIOSDevice(IMobileDevice iDevice)
        {
			if(iDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS && iDevice.DeviceInfo.ExpectInterfaceStatus == DeviceNodeStatus.Unknown)
			{
				return true;
			}
			return false;
        }

		// override this function to handle Attached Sheet Notification
		public override void DidEndSheet (NSNotification notification)
		{
			// Only the transfer sheet is recognised here, and it is just logged.
			NSWindow sheetWindow = notification.Object as NSWindow;
			if (sheetWindow == transUI.TransferWindow)
			{
				Console.WriteLine("transUI.TransferWindow DidEndSheet...");
			}
		}
		
		public void ModalWindowWillClose(object sender, EventArgs e)
		{	
			// sender is treated as the close notification. The trial sheet ends with the code from
			// TrialLimitWindowStatusCode, and the listed tip windows end without a code. Closing
			// ConnectWindow terminates the app. AndroidReconnectTipWindow is subscribed but
			// matches no branch, so closing it does nothing here.
			NSNotification notification = sender as NSNotification;
			NSWindow subWnd = notification.Object as NSWindow;
			// close trial version promotion windows.
			if (subWnd == trialWnd)
			{
				NSApplication.SharedApplication.EndSheet(subWnd, transUI.TrialLimitWindowStatusCode());
			}
			else if (subWnd == transUI.AndroidAuthorizeTipWindow || subWnd == transUI.AndroidRecommendationWindow || 
                subWnd == transUI.iOSRecommendationWindow || subWnd == transUI.USBDebugTipWindow )
			{
				NSApplication.SharedApplication.EndSheet(subWnd);
			}
			else if (subWnd == transUI.ConnectWindow)
			{
				NSApplication.SharedApplication.Terminate(this);
			}
		}
	}
}
