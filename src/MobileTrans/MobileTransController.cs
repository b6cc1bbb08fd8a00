using MobileTrans.UI;

namespace MobileTrans
{
	/// <summary>
	/// The UI's delegate: each callback of the windows calls the MainController method it stands for.
	/// </summary>
	public class MobileTransController : TransfaceDelegate
	{
		MainController mainCtrl;

		public MobileTransController(MainController mainCtrl)
		{
			this.mainCtrl = mainCtrl;
		}

		/// <summary>
		/// Only the target identifier maps to Destination; every other identifier counts as the
		/// source.
		/// </summary>
		static DeviceTypes ToDeviceType(MobileIdentifier nMobileID)
		{
			return nMobileID == MobileIdentifier.kMobileIdentifier_Target ? DeviceTypes.Destination : DeviceTypes.Source;
		}

		public override bool ClearDestination
		{
			set { mainCtrl.SetClearDestination(value); }
		}

		public override void StopConnectDevice(MobileIdentifier nMobileID)
		{
			mainCtrl.CancelConnectDevice(ToDeviceType(nMobileID));
		}

		public override void RetryConnectDevice(MobileIdentifier nMobileID)
		{
			mainCtrl.ReConnectDevice(ToDeviceType(nMobileID));
		}

		public override void SwapSourceAndDestination()
		{
			// Swap, start and replace reuse the window's click handlers, with this object as
			// sender and empty arguments.
			mainCtrl.btnExchange_Click(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// The application delegate must be an AppDelegate; otherwise the cast throws
		/// InvalidCastException.
		/// </summary>
		public override void ReadSupportedList()
		{
			((AppDelegate)MonoMac.AppKit.NSApplication.SharedApplication.Delegate).OpenProductURL("SupportedPhonesURL");
		}

		public override void StartTransfer()
		{
			mainCtrl.btnCopy_Click(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Cancelling and ending a transfer both stop it the same way.
		/// </summary>
		public override void CancelTransfer()
		{
			mainCtrl.StopTransfer();
		}

		public override void EndTransfer()
		{
			mainCtrl.StopTransfer();
		}

		public override void RandomReplaceMobile()
		{
			mainCtrl.lbMorethanTwoPhone_DoubleClick(this, System.EventArgs.Empty);
		}

		public override void SetContentTransfering(TransferContent nContent, bool bTransfer)
		{
			mainCtrl.SetTransContentEnabled(nContent, bTransfer);
		}

		public override MobileSystemType GetDeviceType(MobileIdentifier nMobileID)
		{
			return mainCtrl.GetDeviceType(nMobileID);
		}

		public override void TrialRegist()
		{
			// Same cast as above: it throws if the delegate is not an AppDelegate.
			var app = (AppDelegate)MonoMac.AppKit.NSApplication.SharedApplication.Delegate;
			app.ProcessTrialRegistWndSheet();
		}
	}
}
