/*
 * Copies SMS threads and their messages from the source device to the destination. LoadSmsInfo
 * loads the source threads, and either clears the destination's messages or loads its threads.
 * TransferSms then recreates each thread and its messages. It either saves each item as it goes
 * or, when the destination supports only batch saving, saves everything in one call at the end.
 * Failures from that batch save are reported through OnSaveSmsCompleted. Progress from the batch
 * save arrives through OnProgress, which turns percentages into message counts.
 */
using System;
using System.ComponentModel;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MobileTrans.UI;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.IOS;
using A;

namespace MobileTrans
{
	public class TransferSmsListItem : TransferListItem
	{
		/// <summary>
		/// Number of messages already reported to ShowProgressStep during a batch save, so
		/// OnProgress can report only the difference.
		/// </summary>
		int currentCount = 0;
		string saveDefaultSmsApp = null;
		bool isDefaultSmsAppChanged = false;

		public TransferSmsListItem(int initialID, ZALRELIN.Device.IMobileDevice srcDevice, ZALRELIN.Device.IMobileDevice dstDevice, 
			IRootTransferTask rootTask)
			: base(initialID, srcDevice, dstDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_SMS;
		}
		
		protected override void Init()
		{
			GroupName = "Text messages";
			TotalCount = sourceDevice.SmsManager == null ? 0 : sourceDevice.SmsManager.SMSCount;
		}

		private int ShowSetDefaultSMSMessageBox()
		{
			var transface = rootTask.TransferUI;
			NSAlert box = transface.CommonAlert(TransferAlertID.kTransferAlertID_AndroidSetDefaultSMSApplication);
			return box.RunModal();
		}

		private int ShowRestoreDefaultSMSMessageBox()
		{
			var transface = rootTask.TransferUI;
			NSAlert box = transface.CommonAlert(TransferAlertID.kTransferAlertID_AndroidRestoreDefaultSMSApplication);
			return box.RunModal();
		}

		[Export("RestoreDefaultSmsApp")]
		public void RestoreDefaultSmsApp()
		{
			var dAppManager = destDevice.SmsManager as IDefaultSMSAppManager;
			if (isDefaultSmsAppChanged && dAppManager != null && dAppManager.SupportDefaultSmsApp)
			{
				// Sets the default SMS app back to the saved one and checks again. The prompt
				// repeats while the device still reports a different app, and stops on
				// cancellation or any answer other than 1.
				while (!rootTask.IsCanceled &&
				          !string.Equals(dAppManager.DefaultSmsApp, saveDefaultSmsApp, StringComparison.InvariantCultureIgnoreCase))
				{
					dAppManager.DefaultSmsApp = saveDefaultSmsApp;
					if (ShowRestoreDefaultSMSMessageBox() != 1)
						break;
				}
			}
		}
		
		public override void Cleanup() {}

		public override bool Transfer()
		{
			LoadSmsInfo();

			if (rootTask.IsCanceled)
				return false;
			
			return TransferSms();
		}

		private void LoadSmsInfo()
		{
			StepState = StepStates.Loading;
			var sSmsM = sourceDevice.SmsManager;
			var dSmsM = destDevice.SmsManager;
			
			// Source threads are loaded only if the manager advertises thread support.
			if (sourceDevice.SmsManager != null && ((sourceDevice.SmsManager.Capacitabilities & SmsCapacitabilities.Thread) == SmsCapacitabilities.Thread))
			{
			    if (sSmsM.Threads != null && sSmsM.Threads.SyncState != SyncState.Loaded) 
			    {
			        if (rootTask.IsCanceled)
			            return;
			
			        PhoneTransferTrace.Log("[PT] TransferSms:  sSmsM.Threads.Load");
			        curTask = sSmsM.Threads.Load(null, null);
			        curTask.WaitDone();
			        curTask = null;
			    }
			}
		
			if (rootTask.IsCanceled)
				return;

			if (rootTask.CleanBeforeTransfer)
			{
			    curTask = destDevice.SmsManager.ClearAll(null, null);
			    curTask.WaitDone();
			    curTask = null;
			}
		    else if (destDevice.SmsManager != null && destDevice.SmsManager.Threads.SyncState != SyncState.Loaded)
		    {
		        PhoneTransferTrace.Log("[PT] LoadData: destDevice.SmsManager.Threads.Load");
		        curTask = destDevice.SmsManager.Threads.Load(null, null);
		        curTask.WaitDone();
		        curTask = null;
		    }
		
			StepState = StepStates.Loaded;
		}

		bool TransferSms()
		{
			bool ret = true;
			StepState = StepStates.Start;
			
			var sSmsM = sourceDevice.SmsManager;
			var dSmsM = destDevice.SmsManager;
			var dSmsThreads = destDevice.SmsManager.Threads;
			
			bool FixSmsReceivedMissTime = (destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS);
			bool FixSmsFailedTime = (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Symbian);
			var supportSyncMethods = destDevice.SmsManager.Threads.SupportSyncMethods;
			// Threads are visited from the last index down to 0, and a missing thread list gives a
			// start of -1, so the loop does not run.
			for (int i = (sSmsM.Threads == null ? 0 : sSmsM.Threads.Count) - 1; i >= 0; i--)
			{
			    if (rootTask.IsCanceled)
			        return false;
			
			    // iphone (5) save thread will automatically add a dummy message. so we need a dummy message in source for dest not reduct it. 
			
			    ISmsThread srcSmsThread = sSmsM.Threads[i];
			    if (srcSmsThread.Items.SyncState != SyncState.Loaded)
			    {
			        PhoneTransferTrace.Log("[PT] TransferSms:  smsThread.Items.Load");
			        curTask = srcSmsThread.Items.Load(null, null);
			        curTask.WaitDone();
			        curTask = null;
			    }
			
			    if (rootTask.IsCanceled)
			        return false;
			
			    var numbers = srcSmsThread.Numbers;
			    // A thread counts as having no address when its number list is null, empty, or
			    // starts with an empty number; such threads are recreated with the single
			    // recipient "Draft".
			    bool noAddressOrGroup = (numbers == null || numbers.Length == 0) || string.IsNullOrEmpty(numbers[0]);
			
			    string[] tosOrDraft = noAddressOrGroup ? new string[] { "Draft" } : numbers;
			
			    var destSmsThread = dSmsThreads.Add(srcSmsThread.Id, tosOrDraft, srcSmsThread.Time);
			    // When the destination cannot save items one by one, nothing is written here; the
			    // batch save after the loop writes the whole set.
			    if ((supportSyncMethods & MobileSyncMethods.Save) == MobileSyncMethods.Save)
			    {
			        curTask = destSmsThread.Save(null, null);
			        curTask.WaitDone();
			        curTask = null;
			    }
			
			    bool multSms = !noAddressOrGroup && numbers != null && numbers.Length > 1;
			    foreach (ISmsItem srcSms in srcSmsThread.Items)
			    {
			        if (rootTask.IsCanceled)
			            return false;
			
			        // cannot transfer multy sms : linking to ios' issue
			        string address = srcSms.Number;
			        if (string.IsNullOrEmpty(address))
			        {
			            // A message without its own number takes the thread's first number. If
			            // that is also empty and the destination is Android, it is filed under
			            // "Draft".
			            address = numbers != null && numbers.Length > 0 ? numbers[0] : srcSms.Number;
			        }
			
			        if (string.IsNullOrEmpty(address) && destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android)
			        {
			            address = "Draft";
			        }
			
			        ISmsItem destSms = destSmsThread.Items.Add(srcSms.SmsType, address, srcSms.Body);
			
			        SmsSendState sendState = srcSms.SendState;
			        // For a Symbian source, messages whose sending failed are copied as drafts.
			        if (FixSmsFailedTime && sendState == SmsSendState.Fail)
			        {
			            sendState = SmsSendState.Draft;
			        }
			
			        destSms.SendState = sendState;
			
			        // The read flag is copied only for inbox messages.
			        if (sendState == SmsSendState.InBox)
			        {
			            destSms.Read = srcSms.Read;
			        }
			        destSms.Time = srcSms.Time;
			
			        if ((supportSyncMethods & MobileSyncMethods.Save) == MobileSyncMethods.Save)
			        {
			            PhoneTransferTrace.Log("[PT] TransferSms: dThread.Items.Save");
			            curTask = destSms.Save(null, null);
			            curTask.WaitDone();
			            curTask = null;
			            
			            // Per-message progress is reported only in this per-item save path; in the
			            // batch path OnProgress reports it instead.
			            ShowProgressStep(1);
			            base.OnSaveProgress(this, new ProgressChangedEventArgs(0, this));
			        }
			    }
			
			    if (FixSmsReceivedMissTime)
			    {
			        string address = numbers != null && numbers.Length > 0 ? numbers[0] : string.Empty;
			        var dummyMsg = destSmsThread.Items.Add(SmsType.SMS, address, "Dummy Message");
			        curTask = dummyMsg.Save(null, null);
			        curTask.WaitDone();
			        curTask = null;
			        // The dummy is saved, then deleted and saved again, so the extra message does
			        // not remain on the destination.
			        dummyMsg.Delete();
			        curTask = dummyMsg.Save(null, null);
			        // The save after a deletion may return no task, in which case there is nothing
			        // to wait for.
			        if (curTask != null)
			        {
			            curTask.WaitDone();
			            curTask = null;
			        }
			    }
			}
			
			// Masking with both flags makes this true only when Batch is supported and Save is
			// not. With Batch|Save the masked value is Batch|Save, so the items were already saved
			// individually and no batch save happens.
			if ((supportSyncMethods & (MobileSyncMethods.Batch | MobileSyncMethods.Save)) == MobileSyncMethods.Batch)
			{
			    PhoneTransferTrace.Log("[PT] TransferSms: dThread.Items.Save");
			    curTask = destDevice.SmsManager.Threads.Save(OnSaveSmsCompleted, null);
			    curTask.ProgressChanged += curTask_ProgressChanged;
			    ret = curTask.WaitDone();
			    curTask = null;
			}
			
			// A Failed state set by SafeSaveSmsCompleted is kept here instead of being replaced
			// with Finish.
			if (StepState != StepStates.Failed)
			{
			    StepState = StepStates.Finish;
			}

			return ret;
		}

		void OnSaveSmsCompleted(object sender, SyncCompletedEventArgs e)
		{
			// Only failures that carry a nonzero error code reach the main-thread handler and its
			// alert.
			if (e.Result == SyncResult.Failed && e.ErrorCode != 0)
			{
				InvokeOnMainThread(()=>SafeSaveSmsCompleted(sender, e));
			}
		}

		void SafeSaveSmsCompleted(object sender, SyncCompletedEventArgs e)
		{
			var transface = rootTask.TransferUI;
			NSAlert failedBox = null;
			switch (e.Result)
			{
			    case SyncResult.Cancelled:
			        break;
			    case SyncResult.Failed:
			        StepState = StepStates.Failed;
			        // The error code selects which alert to show; a full message store shows the
			        // disk-space alert along with the device's error text.
			        switch ((SMSErrorCode)e.ErrorCode)
			        {
			            case SMSErrorCode.SMSFull:
			                failedBox = transface.CommonAlertWithString(TransferAlertID.kTransferAlertID_DiskNotEnoughError,
			                    e.ErrorText);
			                break;
			            case SMSErrorCode.MMS:
			                failedBox = transface.CommonAlert(TransferAlertID.kTransferAlertID_SavingMMSFailed);
			                break;
			            case SMSErrorCode.AccessDenied:
			                failedBox = transface.CommonAlert(TransferAlertID.kTransferAlertID_SavingSMSAccessDenied);
			                break;
			            default:
			                failedBox = transface.CommonAlert(TransferAlertID.kTransferAlertID_SavingSMSFailed);
			                break;
			        }
			        break;
			}
			
			if (failedBox != null)
			{
			    System.Console.WriteLine("SaveSmsCompleted failed with errorCode:" + e.ErrorCode);
			    failedBox.RunModal();
			}
		}

		void curTask_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			OnProgress(sender, e);
		}
		
		void OnProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// Converts a percentage into a message count: with TotalCount 250 and 40 percent this
			// gives 100, and if 60 were already reported the step is 40. Integer division rounds
			// down, so 33 percent gives 82.
			int curCount = (TotalCount * e.ProgressPercentage) / 100;
			ShowProgressStep(curCount - currentCount);
			currentCount = curCount;
			var noti = e.UserState as string;
			if (!string.IsNullOrEmpty(noti))
			{
				// A "reboot" note sets the tip text, and any other non-empty note clears it; a
				// null or empty note leaves the tip unchanged.
				switch (noti)
				{
				    case "reboot":
				        rootTask.TransferTipInfo = "reboot";
				        break;
				    default:
				        rootTask.TransferTipInfo = string.Empty;
				        break;
				}
			}
			base.OnSaveProgress(this, new ProgressChangedEventArgs(currentCount, this));
		}
	}
}
