/*
 * Copies call log entries from the source device to the destination. If cleanup is requested,
 * Transfer first clears the destination log; otherwise it loads it. It then adds and saves each
 * source entry one at a time, moving progress on by one per entry.
 */
using System.ComponentModel;
using MonoMac.AppKit;
using MobileTrans.UI;
using ZALRELIN.Device;


namespace MobileTrans
{
	public class TransferCallLogListItem : TransferListItem
	{
		public TransferCallLogListItem(int initialID, ZALRELIN.Device.IMobileDevice srcDevice, ZALRELIN.Device.IMobileDevice dstDevice, 
			IRootTransferTask rootTask)
			:base(initialID, srcDevice, dstDevice, rootTask)
		{
			this.listType = TransferContent.kTransferContent_Calllog;
		}
		
		protected override void Init()
		{
			GroupName = "Call logs";
			TotalCount = sourceDevice.CallManager == null ? 0 : sourceDevice.CallManager.CallLog.Count;
		}

		public override bool Transfer()
		{
			TransferCalllog();
			
			return true;
		}

		void TransferCalllog()
		{
			StepState = StepStates.Loading;
			
			if (rootTask.CleanBeforeTransfer && destDevice.CallManager != null)
			{
			    curTask = destDevice.CallManager.ClearAll(null, null);
			    curTask.WaitDone();
			    curTask = null;
			}
			else if (destDevice.CallManager != null && destDevice.CallManager.CallLog.SyncState != ZALRELIN.Device.SyncState.Loaded)
			{
			    PhoneTransferTrace.Log("[PT] LoadData.CalllogManager.CallLog.Load");
			    curTask = destDevice.CallManager.CallLog.Load(null, null);
			    curTask.WaitDone();
			    curTask = null;
			}
			
			StepState = StepStates.Loaded;
			
			// If the task is cancelled here, the step stays Loaded rather than reaching Finish.
			if (rootTask.IsCanceled)
				return;
			StepState = StepStates.Start;
			
			var sCalllogM = sourceDevice.CallManager;
			// Without a call manager on either side nothing is copied, as Init counts nothing
			// without a source one.
			if (sCalllogM != null && destDevice.CallManager != null)
			foreach (ICallItem callLog in sourceDevice.CallManager.CallLog)
			{
				// Cancellation is checked before each entry, so entries already saved remain on
				// the destination.
				if (rootTask.IsCanceled)
					return;
				
				var destCalllog = destDevice.CallManager.CallLog.Add(callLog.Number, callLog.Time, callLog.Duration, callLog.CallType);
			    PhoneTransferTrace.Log("[PT] TransferCalllog: sCalllogM.CallLog.Save");
				curTask = destCalllog.Save(null, null);
				curTask.WaitDone();
			    curTask = null;
				
				ShowProgressStep(1);
				base.OnSaveProgress(this, new ProgressChangedEventArgs(0, this));
			}
			
			StepState = StepStates.Finish;
		}
	}
}
