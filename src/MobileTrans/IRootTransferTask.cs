using MobileTrans.UI;

namespace MobileTrans
{
	/// <summary>
	/// The running transfer as each Transfer*ListItem sees it.
	/// </summary>
	public interface IRootTransferTask
	{
		bool IsCanceled { get; }
		bool CleanBeforeTransfer { get; }
		bool IsDevicesOnline { get; }
		string TransferCachePath { get; }
		string TransferTipInfo { get; set; }
		Transface TransferUI { get; }
		void UpdateProgress(int nGroupID, int step);
	}
}
