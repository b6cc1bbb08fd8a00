/*
 * Runs one phone-to-phone transfer from a source device to a destination device on macOS, from
 * building the per-category work items to driving a modal transfer sheet. StartTransfer builds the
 * TransferListItem list, registers every group and task with the Transface UI, queues TransferWork
 * on the thread pool, then blocks in a modal loop on the connect window until the sheet ends, and
 * returns endCode. The worker runs the pre-checks on the main thread, then transfers the items in
 * list order, waiting for both devices to be online before each one. Item events and progress
 * callbacks are marshalled to the main thread before they touch the UI. curState, cancelledByUser,
 * curTask and endCode are shared between the UI thread and the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

using MonoMac.AppKit;
using MonoMac.Foundation;

using MobileTrans.UI;

using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.IOS;


using Syromex.CBS;
using A;

namespace MobileTrans
{
	/// <summary>
	/// Lifecycle of a transfer: None before work starts, Working once DoTransfer begins, then
	/// Completed, Failed or Canceled; the cancel methods only turn None or Working into Canceled.
	/// </summary>
	public enum TransferWorkState
	{
		None,
		Working,
		Completed,
		Failed,
		Canceled,
	};

	/// <summary>
	/// Each list item is built with this controller, which exposes public members such as
	/// UpdateProgress, CheckDestDeviceFreeSpace and TransferTipInfo that nothing in this class
	/// calls itself.
	/// </summary>
	public class TransferController : NSObject, IRootTransferTask
	{
		private IMobileDevice destDevice;
		private IMobileDevice sourceDevice;
		private bool cleanBeforeTransfer;
		private TransferParam transferParams;
		/// <summary>
		/// Int32.MaxValue marks an unlimited run in IsTrialVersion; any other value makes the run a
		/// trial, and the value is also handed to the contact item.
		/// </summary>
		private int trialTransferCount;
		/// <summary>
		/// Environment.TickCount taken in StartTransfer; Close turns the difference into elapsed
		/// minutes.
		/// </summary>
		private int transferStartTick;
		private string transferCachePath;
		/// <summary>
		/// Async task the worker is currently blocked on, kept so CancelTransfer can cancel it and
		/// wait for it; it is null between waits.
		/// </summary>
		private IAsyncTask curTask;
		private TransferWorkState curState;
		private bool isCompleted;
		private bool isWorking;
		private bool cancelledByUser;
		/// <summary>
		/// Remaining free space on the destination, set by LoadDestDeviceFreeSpace and reduced by
		/// each successful CheckDestDeviceFreeSpace call; long.MaxValue when the storage info could
		/// not be loaded, so that every check passes.
		/// </summary>
		private long destFreeSpace;
		/// <summary>
		/// Keeps the no-space prompt from being dispatched more than once per controller.
		/// </summary>
		private bool alreadyShowNoSpaceMsgBox;
		private IList<TransferListItem> transferItems;
		private string tipInfo;
		private Transface transUI;
		/// <summary>
		/// Sum of the TotalCount of every list item; it is the denominator of the overall progress
		/// in UpdateProgress.
		/// </summary>
		private int TotalCount;
		private int transedCount;
		/// <summary>
		/// Result returned by StartTransfer: 1 when the worker finished without a user cancel, 0
		/// after CancelTransfer or a refused pre-check, and 0 by default.
		/// </summary>
		private int endCode;
		/// <summary>
		/// Set when the pre-check switched the default SMS app on an Android destination, so
		/// DoTransfer restores the saved one at the end.
		/// </summary>
		private bool isDefaultSmsAppChanged;
		/// <summary>
		/// Static, so IDs keep rising across controllers and group and task IDs from one transfer
		/// never repeat those of an earlier one.
		/// </summary>
		private static int initialID;
		private string saveDefaultSmsApp;
		/// <summary>
		/// True while the UI shows the iOS reboot state; the next non-SMS progress event switches
		/// the UI back to normal.
		/// </summary>
		private bool isIOSRebootState;
		private int MaxProgressValue = 100;

		/// <summary>
		/// param must not be null because its CleanBeforeTransfer is read at once; with either
		/// device null, the analytics records and disconnect subscriptions are skipped, but
		/// Initialize still runs.
		/// </summary>
		public TransferController (IMobileDevice destDevice, IMobileDevice sourceDevice,
		                           TransferParam param, int trialTransferCount, Transface ui)
		{
			// The pool drains the Objective-C objects created inside the block when the using
			// block ends.
			using (new MonoMac.Foundation.NSAutoreleasePool())
			{
				this.destDevice = destDevice;
				this.sourceDevice = sourceDevice;
				
				this.cleanBeforeTransfer = param.CleanBeforeTransfer;
				
				this.transferParams = param;
				this.transferItems = new List<TransferListItem>();
				
				this.trialTransferCount = trialTransferCount;
				
                this.transUI = ui;
                
                if (destDevice != null && sourceDevice != null)
                {
                    // Each key is recorded with "manufacturer_model" in lower case, so
                    // manufacturer "Maker" and model "X1" give "maker_x1"; the pair key joins
                    // source and destination with three underscores.
                    ProductClient.AutoCreatedIncreaseDataCollect("SourcePhone",
                        sourceDevice.DeviceInfo.Manufacturer.ToLower() + "_" + sourceDevice.DeviceInfo.Model.ToLower());
                    ProductClient.AutoCreatedIncreaseDataCollect("DestinationPhone",
                        destDevice.DeviceInfo.Manufacturer.ToLower() + "_" + destDevice.DeviceInfo.Model.ToLower());
                    ProductClient.AutoCreatedIncreaseDataCollect("Source_Destination",
                        sourceDevice.DeviceInfo.Manufacturer.ToLower() + "_" + sourceDevice.DeviceInfo.Model.ToLower()
                        + "___" + destDevice.DeviceInfo.Manufacturer + "_" + destDevice.DeviceInfo.Model.ToLower());
                    
                    // These subscriptions only feed analytics and are removed again in Close.
                    destDevice.DisConnected += destDisConnected;
                    sourceDevice.DisConnected += sourceDisConnected;
                }
                
                Initialize();
			}
		}
		
		public string TransferCachePath
		{
			get {
				// The configured path is read and its directory created on first use, then cached;
				// an empty result is read again on the next access.
				if (string.IsNullOrEmpty(this.transferCachePath))
				{
					transferCachePath = ZalrelinConfig.AppConfig.WorkingDirectory.TransferCachePath;

					System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(transferCachePath);
					if (!dir.Exists)
					{
						dir.Create();
					}
				}
				
				return transferCachePath; 
			}
		}
		
		public TransferWorkState CurrentState
		{
			get { 
				  return curState;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public bool IsCompleted
		{
			// These flags derive only from curState, not from the isCompleted and isWorking
			// fields.
			get { return curState == TransferWorkState.Completed; }
		}
		
		[System.ComponentModel.Browsable(false)]
		public bool IsFailed
		{
			get { return curState == TransferWorkState.Failed; }
		}
		
		[System.ComponentModel.Browsable(false)]
		public bool IsCanceled
		{
			get { return curState == TransferWorkState.Canceled; }
		}
		
		public bool CleanBeforeTransfer
		{
			get { return this.cleanBeforeTransfer; } 
		}
		
		public string TransferTipInfo
		{
			get {return this.tipInfo;}
			set {
				// Null or empty values are ignored, so once set the tip can only be replaced,
				// never cleared; OnTransSubItemProgressChanged compares it with "reboot".
				if (!String.IsNullOrEmpty(value))
					this.tipInfo = value;
			}
		}

        public Transface TransferUI
        {
            get { return this.transUI; }
        }
		
		public bool IsDevicesOnline
		{
			get {
				// Both devices must be non-null here, unlike in the constructor and Close, which
				// check for null.
				return sourceDevice.IsOnline && destDevice.IsOnline;
			}
		}
		
		private void Initialize()
		{
			// Records the whole days since the previous transfer, then stamps the current time as
			// the new last transfer time.
			DateTime lastTransfTime = ZalrelinConfig.AppConfig.PhoneTransfer.LastPhoneTransferTime;
			TimeSpan ts = DateTime.Now - lastTransfTime;
			// A stored time in the future gives a negative span and is not recorded; 2.5 days ago
			// gives Days 2 and records "2".
			if (ts.Days >= 0)
			{
				ProductClient.AutoCreatedIncreaseDataCollect("TransDay", ts.Days.ToString());
			}
			
			ZalrelinConfig.AppConfig.PhoneTransfer.LastPhoneTransferTime = DateTime.Now;
		}
		
		/// <summary>
		/// Detaches the disconnect handlers and records the run time; it runs from Cancel and from
		/// the transfer window closing, and each call records another sample.
		/// </summary>
		private void Close()
		{
			using (new MonoMac.Foundation.NSAutoreleasePool())
			{
				if (destDevice != null)
				{
					destDevice.DisConnected -= destDisConnected;
				}
				
				if (sourceDevice != null)
				{
					sourceDevice.DisConnected -= sourceDisConnected;
				}
				
				int stopTick = Environment.TickCount;
				// In an unchecked context the int subtraction still gives the right milliseconds
				// across a TickCount wrap; integer division truncates, so 150000 ms becomes 2
				// minutes and 119 seconds becomes 1.
				int statTime = (int)(stopTick - transferStartTick) / 1000 / 60;
				ProductClient.AutoCreatedIncreaseDataCollect("TransTime", Utils.FormatNumbersRegion(statTime, 10));
			}
		}
		
		/// <summary>
		/// Only counts the disconnect; the transfer loop notices an offline device through
		/// WaitConnectDevice instead.
		/// </summary>
		private void sourceDisConnected(object sender, EventArgs e)
		{
			using (new MonoMac.Foundation.NSAutoreleasePool())
			{
				if (sourceDevice != null)
				{
					ProductClient.AutoCreatedIncreaseDataCollect("TransDisconnect",
					                                             sourceDevice.DeviceInfo.Manufacturer + "_" + sourceDevice.DeviceInfo.Model);
				}
			}
		}
		
		private void destDisConnected(object sender, EventArgs e)
		{
			using (new MonoMac.Foundation.NSAutoreleasePool())
			{
				if (destDevice != null)
				{
					ProductClient.AutoCreatedIncreaseDataCollect("TransDisconnect",
					                                             destDevice.DeviceInfo.Manufacturer + "_" + destDevice.DeviceInfo.Model);
				}
			}
		}
		
		bool IsTrialVersion()
		{
			return this.trialTransferCount != Int32.MaxValue;
		}
		
		/// <summary>
		/// Marks an unfinished transfer as canceled and calls Close, but cancels no running task
		/// and leaves endCode unchanged; InitTransferItems uses it when nothing is selected.
		/// </summary>
		public void Cancel()
		{
			switch (curState)
			{
				case TransferWorkState.None:
					curState = TransferWorkState.Canceled;
					break;
				case TransferWorkState.Working:
					curState = TransferWorkState.Canceled;
					break;
				default:
					break;
			}
			
			Close();
		}
		
		/// <summary>
		/// User cancel: the state is switched first, so the worker's IsCanceled checks see it, and
		/// then the pending device task and every item are cancelled.
		/// </summary>
		public void CancelTransfer()
		{
			TransferWorkState oldState = this.curState;
			switch (oldState)
			{
				case TransferWorkState.None:
					this.curState = TransferWorkState.Canceled;
					break;
				case TransferWorkState.Working:
					this.curState = TransferWorkState.Canceled;
					break;
				default:
					break;
			}

			ProductClient.CommIncreaseDataCollect("TransStatus", "TransNormalFail");
            
			// A local copy is taken because the worker sets curTask back to null between waits,
			// which could happen between the null check and the calls.
			var task = this.curTask;
			if (task != null)
			{
				task.Cancel();
				// Blocks the caller until the worker's current wait has ended.
				task.WaitDone();
			}
			
			foreach (TransferListItem item in transferItems)
			{
				item.Cancel();
			}
			
			this.cancelledByUser = true;
			// TransferCompleted only sets endCode to 1 when cancelledByUser is false, so this 0 is
			// what StartTransfer returns.
			this.endCode = 0;
		}
		
		public int StartTransfer()
		{
            // Order matters: the start tick, the item list and the UI registration must all exist
            // before the worker is queued and the sheet is shown.
            TransferUtils.EnabledPowersave(false);
            
            transferStartTick = Environment.TickCount;
            this.InitTransferItems();
            this.InitialUITask();
            
            // An empty selection already moved the state to Canceled inside InitTransferItems, so
            // no worker is started and the sheet only shows the empty list.
            if (curState == TransferWorkState.None)
			{
				ThreadPool.QueueUserWorkItem(this.TransferWork);
			}

            transUI.TransferWindow.WillClose += TransferWindowWillClose;
            // The sheet's end handler calls StopModal; EndSheet in TransferWindowWillClose
            // triggers it, which makes RunModalForWindow return.
            NSApplication.SharedApplication.BeginSheet(transUI.TransferWindow,
                                                       transUI.ConnectWindow,
                                                       () => { NSApplication.SharedApplication.StopModal(); });
            NSApplication.SharedApplication.RunModalForWindow(transUI.ConnectWindow);
            Console.WriteLine("end runModalForWindow");

            // Both handlers are detached once the modal loop has returned, so a later controller
            // does not get this one's events.
            transUI.TransferWindow.WillClose -= TransferWindowWillClose;
            TransferItem.stateChangedNotify -= OnTransItemStateChanged;
			return this.endCode;
		}
		
		/// <summary>
		/// Builds one list item per selected category, each subscribed to progress events, and
		/// totals their counts for the progress bar.
		/// </summary>
		private void InitTransferItems()
		{
			TotalCount = 0;
			transedCount = 0;
			
			// Each item receives the current initialID and the counter then skips past it and the
			// item's TotalCount; with initialID 1 and 5 contacts, the next item starts at 7.
			initialID += 1;
			
			try
			{
				TransferItem.stateChangedNotify += OnTransItemStateChanged;
                
            
				TransferParam param = this.transferParams;

                if (param.ContactNeedTransfer)
                {
                    TransferListItem item = new TransferContactListItem(initialID, sourceDevice, destDevice, this, trialTransferCount);
                    TotalCount += item.TotalCount;
                    initialID = initialID + item.TotalCount + 1;
                    item.ItemProgressChanged += OnTransSubItemProgressChanged;
                    transferItems.Add(item);
                }
				
				// A trial run keeps only the contact item; this early return also skips the
				// empty-selection check below, while the finally block still runs.
				if (IsTrialVersion())
				{
					System.Console.WriteLine("TrialVersion!!");
					return;
				}


                TransferListItem smsItem = null;
                TransferListItem photoItem = null;
                if (param.SMSNeedTransfer)
                {
                    TransferListItem item = new TransferSmsListItem(initialID, sourceDevice, destDevice, this);
                    item.ItemProgressChanged += OnTransSubItemProgressChanged;
                    transferItems.Add(item);
                    TotalCount += item.TotalCount;
                    initialID = initialID + item.TotalCount + 1;
                    smsItem = item;

                }

                if (param.CallLogNeedTransfer)
                {
                    TransferListItem item = new TransferCallLogListItem(initialID, sourceDevice, destDevice, this);
                    TotalCount += item.TotalCount;
                    initialID = initialID + item.TotalCount + 1;
                    item.ItemProgressChanged += OnTransSubItemProgressChanged;
                    transferItems.Add(item);
                }


                if (param.AppNeedTransfer)
                {
                    TransferListItem item = new TransferAppListItem(initialID, sourceDevice, destDevice, this);
                    TotalCount += item.TotalCount;
                    initialID = initialID + item.TotalCount + 1;
                    item.ItemProgressChanged += OnTransSubItemProgressChanged;
                    transferItems.Add(item);
                }


                if (param.MusicNeedTransfer)
                {
                    TransferListItem item = new TransferAudioListItem(initialID, sourceDevice, destDevice, this);
                    TotalCount += item.TotalCount;
                    initialID = initialID + item.TotalCount + 1;
                    item.ItemProgressChanged += OnTransSubItemProgressChanged;
                    transferItems.Add(item);
                }


                if (param.VideoNeedTransfer)
                {
                    TransferListItem item = new TransferVideoListItem(initialID, sourceDevice, destDevice, this);
                    TotalCount += item.TotalCount;
                    initialID = initialID + item.TotalCount + 1;
                    item.ItemProgressChanged += OnTransSubItemProgressChanged;
                    transferItems.Add(item);
                }


                if (param.PhotoNeedTransfer)
                {
                    TransferListItem item = new TransferPhotoListItem(initialID, sourceDevice, destDevice, this);
                    photoItem = item;
                    TotalCount += item.TotalCount;
                    initialID = initialID + item.TotalCount + 1;
                    item.ItemProgressChanged += OnTransSubItemProgressChanged;
                    transferItems.Add(item);
                }

                // DoTransfer follows list order, so an iOS destination gets SMS moved to the end,
                // and on iOS 6 or later photos are then moved behind SMS.
                if (smsItem != null && destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS)
                {
                    transferItems.Remove(smsItem);
                    transferItems.Add(smsItem);
                    if (smsItem != null && photoItem != null && destDevice.DeviceInfo.OSVersionCode.Major >= 6)
                    {
                        transferItems.Remove(photoItem);
                        transferItems.Add(photoItem);
                    }
                }
				// No work at all cancels the run, which keeps StartTransfer from queuing the
				// worker.
				if (TotalCount > 0)
				{
					MaxProgressValue = TotalCount;
				}
				else
				{
					this.Cancel();
				}
			}
			finally{
				// Runs on every path, including the trial return, so the maximum always ends up
				// equal to TotalCount.
				MaxProgressValue = TotalCount;
			}
		}
		
		/// <summary>
		/// Registers each item as a group with its count and each sub item as a task under it, all
		/// waiting, in the final list order.
		/// </summary>
		private void InitialUITask()
		{
			transUI.TransferWillStart();
			foreach (var item in transferItems)
			{
				transUI.AddTransferGroup(item.GroupID, item.ListType, item.TotalCount);
				foreach (var task in item.SubItems)
				{
					transUI.AddTransferTask(task.ID, task.Title, item.GroupID);
				}
				transUI.SetGroupState(item.GroupID, TransferGroupState.kTransferGroupState_Waiting);
			}
			transUI.TransferDidStart();
			transUI.SetTranferState(TransferState.kTransferState_Normal);
		}

        private void TransferWork(object state)
        {
            // The items are transferred only when the pre-checks return 0; a refusal has already
            // closed the window in CheckTransfer.
            if (CheckTransfer() == 0)
            {
                this.DoTransfer();
            }
        }
		
		private void DoTransfer()
		{
			// A transfer canceled before the worker gets here returns without calling
			// TransferCompleted.
			if (IsCanceled)
			{
				return;
			}
			
			this.isWorking = true;
			
			if (curState == TransferWorkState.None)
			{
				curState = TransferWorkState.Working;
			}
			
			// An Android destination stays in restore mode for the whole loop and leaves it in the
			// finally block, even when an exception is thrown.
			if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android)
			{
				destDevice.EnterRestoreMode();
			}
			
			try
			{
				foreach (var item in transferItems)
				{
					if (!IsCanceled)
					{
						// Short-circuit: the destination is only waited for when the source came
						// online; if either is offline, the run fails and later items are skipped.
						bool isOnline = this.WaitConnectDevice(sourceDevice) && this.WaitConnectDevice(destDevice);
						
						if (!isOnline && !IsCanceled)
						{
							curState = TransferWorkState.Failed;
						}

					}
                    // The group is shown as transferring even when the item is skipped because the
                    // run was canceled or failed.
                    SafeSetGroupState(item.GroupID, TransferGroupState.kTransferGroupState_Transfering);
					
					 
					if (!IsCanceled && !IsFailed)
					{
						try
						{
							// A throwing Transfer is treated like a returned one; whether the item
							// counts as failed is decided only by the controller state checked
							// below.
							item.Transfer();
							
						}
						catch(Exception)
						{
							item.StepState = StepStates.Finish;
						}
						item.StepState = StepStates.Finish;
					}
					
					// Canceled or failed runs mark the item, and every sub item not yet finished,
					// as failed.
					if (IsCanceled || IsFailed)
					{
						item.StepState = StepStates.Failed;
						Console.WriteLine(string.Format("Transfer IsCanceled:{0}, IsFailed:{1}, cancelledByUser:{2}", IsCanceled, IsFailed, cancelledByUser));
						PhoneTransferTrace.Log(string.Format("Transfer IsCanceled:{0}, IsFailed:{1}", IsCanceled, IsFailed));

                        foreach (var subItem in item.SubItems)
                        {
                            if (subItem.Step != DetialStepStates.Finish)
                            {
                                subItem.Step = DetialStepStates.Failed;
                            }
                        }
					}
					else
					{
						item.StepState = StepStates.Finish;
					}

                    // After any end other than a user cancel, sub items the item left unfinished
                    // are also shown as failed.
                    if (!this.cancelledByUser)
                    {
                        foreach (var subItem in item.SubItems)
                        {
                            if (subItem.Step != DetialStepStates.Finish)
                            {
                                subItem.Step = DetialStepStates.Failed;
                            }
                        }
                    }

                    // A failed item keeps its transferring look instead of being shown as
                    // finished.
                    if (item.StepState != StepStates.Failed)
                    {
                        SafeSetGroupState(item.GroupID, TransferGroupState.kTransferGroupState_Finished);
                    }

                    
				}
				
				PhoneTransferTrace.Log("Transfer Cleanup...");
				// Each item's Cleanup runs even if another one throws.
				foreach (var item in transferItems)
				{
					try
					{
						item.Cleanup();
					}
					catch(Exception)
					{
					}
				}
				
				if (this.isDefaultSmsAppChanged)
				{
					RestoreDefaultSmsApp();
				}
				
				PhoneTransferTrace.Log("Transfer Completed");
			}
			catch(Exception)
			{
				// Only a Working run turns Failed on an unexpected exception; a Canceled or
				// already Failed state is kept.
				if (curState == TransferWorkState.Working)
				{
					curState = TransferWorkState.Failed;
				}
			}
			finally{
				// A destination marked Installed is reset to None after the run.
				if (destDevice.DeviceInfo.DriverInstallState == DeviceDriverInstallState.Installed)
				{
					destDevice.DeviceInfo.DriverInstallState = DeviceDriverInstallState.None;
				}
				
				if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android)
				{
					destDevice.LeaveRestoreMode();
				}
			}

			using (new MonoMac.Foundation.NSAutoreleasePool())
			{
				ProductClient.CommIncreaseDataCollect("AllFunctions", "Transfer_View_Success");
				ProductClient.CommIncreaseDataCollect("TransStatus", "TransSuccess");
			}
			
			// Only a run still in Working becomes Completed; Failed and Canceled stay as they are.
			if (curState == TransferWorkState.Working)
			{
				curState = TransferWorkState.Completed;
			}
			
			this.isCompleted = true;
			this.isWorking = false;
			TransferItem.stateChangedNotify -= OnTransItemStateChanged;
			
			TransferCompleted(true);
		}
		
		/// <summary>
		/// Queued to the main thread; a normal end sets endCode to 1, a user cancel first shows the
		/// cancel state, and in both branches the UI then gets kTransferState_Succeed.
		/// </summary>
		private void TransferCompleted(object userState)
		{
            BeginInvokeOnMainThread(
                new NSAction(
                    () =>
                    {
				        if(!cancelledByUser)
				        {
				            this.endCode = 1;
                            
				        }
                        else
                        {
                            transUI.SetTranferState(TransferState.kTransferState_DidCancel);
                        }
						
						transUI.SetTranferState(TransferState.kTransferState_Succeed);
                    }
                ));
		}
		
		public void TransferWindowWillClose(object sender, EventArgs e)
		{
		    // The sender is expected to be an NSNotification whose Object is the closing window;
		    // only the transfer window ends the sheet, which in turn stops StartTransfer's modal
		    // loop.
		    NSNotification notifyObjectValue = sender as NSNotification;
			NSWindow theWindow = ((NSObject)notifyObjectValue.Object) as NSWindow;

			if (theWindow == transUI.TransferWindow)
			{
                Console.WriteLine("TransferWindowWillClose...");
				NSApplication.SharedApplication.EndSheet(transUI.TransferWindow);
				this.Close();
			}
		}
		
		/// <summary>
		/// Blocks until an offline device has tried to connect, and stores the connect task in
		/// curTask so CancelTransfer can interrupt it; returns false for a null device and
		/// otherwise the device's online state afterwards.
		/// </summary>
		private bool WaitConnectDevice(IMobileDevice device)
		{
			if (device != null)
			{
				if (!IsCanceled && !device.IsOnline)
				{
				    var task = device.BeginConnect(null, null);
					// The wait result is ignored; only IsOnline decides the outcome.
					if(task != null)
					{
						this.curTask = task;
						var result = task.WaitDone();
						this.curTask = null;
					}
				}
				
				return device.IsOnline;
			}
			
			return false;
		}
		
		private void LoadDestDeviceFreeSpace()
		{
			// Loads the storage info only when it is not already loaded and retries once when the
			// first load ends in Error; another unfinished state gets no retry.
			if (destDevice.StorageInfos.SyncState != SyncState.Loaded)
			{
				this.curTask = destDevice.StorageInfos.Load(null, null);
				this.curTask.WaitDone();
				this.curTask = null;
				
				if (destDevice.StorageInfos.SyncState == SyncState.Error)
				{
					PhoneTransferTrace.Log("First time to load device storage infos error, load again...");
					this.curTask = destDevice.StorageInfos.Load(null, null);
					this.curTask.WaitDone();
					this.curTask = null;
				}
			}
			
			if (destDevice.StorageInfos.SyncState == SyncState.Loaded)
			{
				this.destFreeSpace = destDevice.StorageInfos.Card.Available;
			}
			else
			{
				PhoneTransferTrace.Log("loading dest device storage infos error, transfering...");
				// With the storage info unknown, the free space is taken as unlimited so the
				// transfer still goes ahead.
				this.destFreeSpace = long.MaxValue;
			}
		}	
		
		/// <summary>
		/// Reserves space for one copy: the free space must be strictly greater than the need, so
		/// 100 free with 100 needed fails, while 100 free with 40 needed passes and leaves 60.
		/// </summary>
		public bool CheckDestDeviceFreeSpace(long needSpace)
		{
			bool result = this.destFreeSpace > needSpace;
			if (result)
			{
				this.destFreeSpace -= needSpace;
			}
			else
			{
				ShowNoSpaceErrorMessageBox();
			}
			
			return result;
		}
		
		private void ShowNoSpaceErrorMessageBox()
		{
			if (!alreadyShowNoSpaceMsgBox)
			{
				// The flag is set before the dispatch, so later calls during the same run do
				// nothing; InvokeOnMainThread waits for the block to finish.
				alreadyShowNoSpaceMsgBox = true;
                InvokeOnMainThread(
                    new NSAction(
                        ()=>
                    {
					    SafeShowNoSpaceErrorMessageBox();
				    }));
			}
		}
		
		private void SafeShowNoSpaceErrorMessageBox()
		{
		}
		
		/// <summary>
		/// Called on the main thread from SafeCheckTransfer; it repeats the prompt until the
		/// destination allows installs from outside the market, and returns 0 once the user answers
		/// anything but 1 or the device goes offline.
		/// </summary>
		private int CheckAllowUnMarketAppInstall()
		{
			int checkResult = 1;
			// A run canceled before the loop returns 1 without prompting.
			while (!IsCanceled && !destDevice.AppManager.IsAllowUnMarketInstall)
			{
				checkResult = ShowAllowUnMarketMessageBox();
				if (checkResult != 1 || !destDevice.IsOnline)
				{
					checkResult = 0;
					break;
				}
			}
			return checkResult;
		}
		
		private int ShowAllowUnMarketMessageBox()
		{
			var result = 0;
			
			var alert = this.transUI.CommonAlert(TransferAlertID.kTransferAlertID_AllowUnmarketInstall);
			
			// RunModal blocks until the alert is answered; callers treat a result of 1 as
			// permission to go on.
			result = alert.RunModal();
			
			return result;
		}
		
		/// <summary>
		/// Adds the step to the shared count and posts the overall fraction; with TotalCount 40 and
		/// 10 steps done the bar shows 0.25.
		/// </summary>
		public void UpdateProgress(int nGroupID, int step)
		{
			transedCount += step;

			BeginInvokeOnMainThread(
                new NSAction(
                    () => 
                    {transUI.SetTransferProgress((float)(transedCount) / (float)(TotalCount));}
                    ));
		}
		
		private void btnResult_Click(object sender, EventArgs e)
		{
			if (IsCompleted)
			{
				this.Close();
				return;
			}
			
			this.Close();
		}
		
		/// <summary>
		/// Maps item state changes to task states on the main thread; sender must be a TransferItem
		/// for the Finish and failure branches.
		/// </summary>
		private void OnTransItemStateChanged(object sender, ItemChangedEventArgs e)
		{
            BeginInvokeOnMainThread(
                new NSAction(
                    () =>
                    {
				        if (e.ItemState == DetialStepStates.Normal)
				        {
					        transUI.SetTaskState(e.ItemID, TransferTaskState.kTransferTaskState_Waiting);
				        }
				        else if (e.ItemState == DetialStepStates.Start || e.ItemState == DetialStepStates.Loading)
				        { 
					        transUI.SetTaskState(e.ItemID, TransferTaskState.kTransferTaskState_Transfering);
				        }
				        else if (e.ItemState == DetialStepStates.Finish)
				        {
					        transUI.SetTaskState(e.ItemID, TransferTaskState.kTransferTaskState_TransferSucceed);
					
					        TransferItem titem = sender as TransferItem;
					        // ProgressFinished ensures a finished item adds to its group's count
					        // only once, even if Finish is reported again.
					        if (!titem.ProgressFinished)
					        {
						        titem.ProgressFinished = true;
						        transUI.AddGroupFinishItemCount(titem.OwnerID);
					        }
				        }
				        else if (e.ItemState == DetialStepStates.Failed || e.ItemState == DetialStepStates.Cancelled)
				        {
					        transUI.SetTaskState(e.ItemID, TransferTaskState.kTransferTaskState_TransferFailed);
					
					        TransferItem titem = sender as TransferItem;
					        // Only failures that carry a tooltip get a specific error code; the
					        // rest are only marked failed.
					        if (titem.FailToolTip != null && titem.FailToolTip != String.Empty)
					        {
						        ProcessDetailError(titem.ID, titem.FailToolTip);
					        }
				        }
				        else if (e.ItemState == DetialStepStates.Converting)
				        {
				        }
                    }
                    )); 
		}
		
		/// <summary>
		/// Lazily built, static map from known failure texts to indexes; lookup is exact and
		/// case-sensitive, and an unknown text sets no error code.
		/// </summary>
		private static Dictionary<string, int> knowedDetailError;
		private void ProcessDetailError(int nTaskID, string detail)
		{
			PhoneTransferTrace.Log(String.Format("ProcessDetailError nTaskID {0}, detail {1}", nTaskID, detail));
			Console.WriteLine("ProcessDetailError nTaskID {0}, detail {1}", nTaskID, detail);
			
			if (detail != null)
			{
				if (knowedDetailError == null)
				{
					// The capacity of 17 matches the 17 entries added below.
					knowedDetailError = new Dictionary<string, int>(17);
					knowedDetailError.Add("INF_Transfer_Error_File", 0);
					knowedDetailError.Add("INF_PhoneTransferMain_NotSupportCopy", 1);
					knowedDetailError.Add("Failed_No_Space", 2);
					knowedDetailError.Add("Failed_Miss_Component", 3);
					knowedDetailError.Add("Failed_Container_Error", 4);
					knowedDetailError.Add("Failed_Older_Sdk", 5);
					knowedDetailError.Add("Failed_Shared_User_Incompatible", 6);
					knowedDetailError.Add("Failed_Update_Incompatible", 7);
					knowedDetailError.Add("Failed_Dexopt", 8);
					knowedDetailError.Add("Failed_Already_Exists", 9);
					knowedDetailError.Add("Failed_Conflicting_Provider", 10);
					knowedDetailError.Add("Failed_Inconsistent_Certificates", 11);
					knowedDetailError.Add("Failed_Manifest_Malformed", 12);
					knowedDetailError.Add("Failed_Unexpected_Exception", 13);
					knowedDetailError.Add("Failed_No_Certificates", 14);
					knowedDetailError.Add("install_failed_invalid_apk", 15);
					knowedDetailError.Add("install_failed_media_unavailable", 16);
				}
				
				int id;
				if (knowedDetailError.TryGetValue(detail, out id))
				{
					switch (id)
					{
						case 0:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_FileError);
					        break;
						case 1:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_NotSupportCopy);
					        break;
						case 2:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_NoSpace);
					        break;
						case 3:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_MissComponent);
					        break;
						case 4:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_ContainerError);
					        break;
						case 5:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_OlderSDK);
					        break;
						case 6:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_SharedUserIncompatible);
					        break;
						case 7:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_UpdateIncompatible);
					        break;
						case 8:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_Dexpot);
					        break;
						case 9:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_AlreadyExists);
					        break;
						case 10:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_ConflictingProvider);
					        break;
						case 11:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_InconsistentCertificates);
					        break;
						case 12:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_MainfestMalformed);
					        break;
						case 13:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_UnexpectedException);
					        break;
						case 14:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_NoCertificates);
					        break;
						case 15:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_InstallFailed_InvalidAPK);
					        break;
						case 16:
					        transUI.SetTaskFailErrorCode(nTaskID, KnowedTaskErrorCode.kKnowedTaskErrorCode_InstallFailed_MediaUnavilable);
					        break;
					}
				}
			}
		}
		
		/// <summary>
		/// Picture and call log events each add one finished item to their group, SMS events update
		/// the group count, and other types set per-task progress from a percentage.
		/// </summary>
		private void OnTransSubItemProgressChanged(object sender, ProgressChangedEventArgs e)
		{
            BeginInvokeOnMainThread(
                new NSAction(
                    () =>
                    {
				        TransferListItem item = sender as TransferListItem;
				
				        if (item.ListType == TransferContent.kTransferContent_Picture || 
                            item.ListType == TransferContent.kTransferContent_SMS || item.ListType == TransferContent.kTransferContent_Calllog)
				        {
					        if (item.ListType == TransferContent.kTransferContent_Picture || item.ListType == TransferContent.kTransferContent_Calllog)
					        {
						        transUI.AddGroupFinishItemCount(item.GroupID);
					        }
					        else
					        {						
						        // An iOS destination reports the SMS finished count in
						        // ProgressPercentage, so it is set directly instead of
						        // incremented.
						        if (this.destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS)
						        {
							        transUI.SetGroupFinishItemCount(item.GroupID, e.ProgressPercentage);
						        }
						        else
						        {
							        transUI.AddGroupFinishItemCount(item.GroupID);
						        }

						        // The tip text "reboot" switches the UI into the iOS rebooting
						        // state until a non-SMS event arrives.
						        if (this.TransferTipInfo == "reboot")
						        {
                                    Console.WriteLine("iOSDevice is rebooting...");
							        transUI.SetTranferState(TransferState.kTransferState_iOSRebooting);
							        this.isIOSRebootState = true;
						        }
					        }
				        }
				        else
				        {
					        if (this.isIOSRebootState)
					        {
						        transUI.SetTranferState(TransferState.kTransferState_Normal);
						        this.isIOSRebootState = false;
					        }
					
					        // UserState must hold the TransferItem being copied; a percentage of
					        // 45 gives task progress 0.45.
					        TransferItem item2 = (TransferItem)e.UserState;
					        transUI.SetTaskProgress(item2.ID, (float)(e.ProgressPercentage) / 100.0f);
				        }
                    }));
		}
		
		private void SafeSetGroupState(int nGroupID, TransferGroupState state)
		{
            // InvokeOnMainThread makes the worker wait until the UI has applied the state.
            InvokeOnMainThread(new NSAction(() => {
			    transUI.SetGroupState(nGroupID, state);
            }));
		}

        /// <summary>
        /// Trial runs skip every pre-check and return 0; otherwise the checks run synchronously on
        /// the main thread, so nRet is set before it is returned.
        /// </summary>
        private int CheckTransfer()
        {
            int nRet = 0;
            if (!IsTrialVersion())
            {
                InvokeOnMainThread(
                    new NSAction(
                        () =>
                        {
                            nRet = SafeCheckTransfer();
                            if (nRet != 0)
                            {
                                this.endCode = 0;
                                // Closing the window raises TransferWindowWillClose, which ends
                                // the sheet and returns StartTransfer with endCode 0.
                                transUI.TransferWindow.Close();
                            }
                        }));
            }
            return nRet;
        }
		
		private int SafeCheckTransfer()
		{
			// The space alert returns 1 to abort; any other answer carries on with the transfer.
			if (CheckFreeSpace() == 1)
			{
				PhoneTransferTrace.Log("dest device has no enough space, can not copy!");
				return -1;
			}
			
			if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android && transferParams.SMSNeedTransfer)
			{
				var smsManager = destDevice.SmsManager as IDefaultSMSAppManager;
				if (smsManager != null && smsManager.SupportDefaultSmsApp)
				{
					// The current default SMS app is saved before switching, so
					// RestoreDefaultSmsApp can put it back after the transfer.
					saveDefaultSmsApp = smsManager.DefaultSmsApp;
					// Each pass requests the switch and asks the user to confirm it on the device;
					// the loop ends once the device reports this app as default, or returns -1 on
					// any answer but 1 or a lost device.
					while (!IsCanceled && !smsManager.IsDefaultSmsApp)
					{
						smsManager.IsDefaultSmsApp = true;
						isDefaultSmsAppChanged = true;
						
						if (ShowSetDefaultSMSMessageBox() != 1 || !destDevice.IsOnline)
						{
							return -1;
						}
					}
				}
			}
			
			if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android && transferParams.AppNeedTransfer)
			{
				if(CheckAllowUnMarketAppInstall() != 1)
				{
					return -1;
				}
			}

			if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS && transferParams.SMSNeedTransfer)
			{
				var iosDeviceInfo = destDevice.DeviceInfo as IIOSDeviceInfo;

                // 0 means the check passed; -1 and -35 prompt the user and check again, and any
                // other code is logged and the transfer goes on.
                int encryStatus = iosDeviceInfo.IsOpenEncryBackup();
                while (encryStatus != 0)
                {
                    if (encryStatus == -1)
                    {
                        var result = transUI.CommonAlert(TransferAlertID.kTransferAlertID_iOSBackupEncryptError);
                        // An answer of 0 or a lost device abandons the transfer; any other answer
                        // checks the encryption state again.
                        if (result.RunModal() == 0 || !destDevice.IsOnline)
                        {
                            PhoneTransferTrace.Log("Backup is encrypt, and user cancel to copy or device is disconnected!");
                            return -1;
                        }
                    }
                    else if (encryStatus == -35) //MobileSync "-35 Device locked" error
                    {
                        var alert = transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_iOSUnkeepPasscode, destDevice.DeviceInfo.DisplayName);
                        if (alert.RunModal() == 0 || !destDevice.IsOnline)
                        {
                            PhoneTransferTrace.Log("IOSDevice is locked, and user cancel to copy or device is disconnected!");
                            return -1;
                        }
                    }
                    else
                    {
                        PhoneTransferTrace.Log(String.Format("IOSDevice check encrypt with unexcepted code: {0}", encryStatus));
                        break;
                    }
                    
                    encryStatus = iosDeviceInfo.IsOpenEncryBackup();
                }

                bool findmyiphone = iosDeviceInfo.IsOpenFindMyiPhone();
                // Repeats the prompt until the device reports that the feature is off, or the user
                // answers 0, or the device goes offline.
                while (findmyiphone)
                {
                    var result = transUI.CommonAlert(TransferAlertID.kTransferAlertID_iOSFindMyiPhoneError);
                    if (result.RunModal() == 0 || !destDevice.IsOnline)
                    {
                        PhoneTransferTrace.Log("FindMyiPhone is opened, and user cancel to copy!");
                        return -1;
                    }

                    findmyiphone = iosDeviceInfo.IsOpenFindMyiPhone();
                }
			}
			
			return 0;
		}
		
		/// <summary>
		/// Compares the total NeedSpace of all items with the loaded free space; 500 needed against
		/// 300 free shows the alert and returns its answer, otherwise 0.
		/// </summary>
		private int CheckFreeSpace()
		{
			int checkResult = 0;
			// This blocks the main thread while the storage info loads, because SafeCheckTransfer
			// runs there.
			LoadDestDeviceFreeSpace();
			long needSpace = 0;
			foreach (var item in transferItems)
			{
				needSpace += item.NeedSpace;
			}
			if (needSpace > this.destFreeSpace)
			{
				PhoneTransferTrace.Log(String.Format("destDevice space not enough with needSpace:{0}, destFreeSpace:{1}", needSpace, destFreeSpace));
				var alert = this.transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_SpaceNotEnoughError, "No enough space ");
				
				checkResult = alert.RunModal();
			}
			
			return checkResult;
		}
		
		private int ShowSetDefaultSMSMessageBox()
		{
			var nRet = 0;
			// Called from the main thread during the pre-check, so the block runs at once and nRet
			// holds the answer when it is returned.
			this.InvokeOnMainThread(
                new NSAction(
                    () =>
                    {
				        var alert = transUI.CommonAlert(TransferAlertID.kTransferAlertID_AndroidSetDefaultSMSApplication);
				        nRet = alert.RunModal();
			        })); 
			
			return nRet;
		}
		
		/// <summary>
		/// Runs on the worker after the items are cleaned up; it writes the saved name back and
		/// asks the user to confirm, repeating until the device reports the saved app again, with
		/// names compared ignoring case.
		/// </summary>
		private void RestoreDefaultSmsApp()
		{
			var smsManager = destDevice.SmsManager as IDefaultSMSAppManager;
			if (isDefaultSmsAppChanged && smsManager != null && smsManager.SupportDefaultSmsApp)
			{
				while(!string.Equals(smsManager.DefaultSmsApp, saveDefaultSmsApp, StringComparison.InvariantCultureIgnoreCase))
				{
					smsManager.DefaultSmsApp = saveDefaultSmsApp;
					// Any answer but 1, or a lost device, stops the loop and leaves the default as
					// it is.
					if (ShowRestoreDefaultSMSMessageBox() != 1 || !destDevice.IsOnline)
					{
						break;
					}
				}
			}
		}
		
		private int ShowRestoreDefaultSMSMessageBox()
		{
			int nRet = 0;
			// Called from the worker thread, so the alert is shown on the main thread and the
			// worker waits for the answer.
			this.InvokeOnMainThread(
                new NSAction(
                    () =>
                    {
				        var alert = this.transUI.CommonAlert(TransferAlertID.kTransferAlertID_AndroidRestoreDefaultSMSApplication);
				        nRet = alert.RunModal();
                    })); 
			
			return nRet;
		}
	}
}
