/*
 * Reports the source device's movie count and loads the destination's video library, as the Videos
 * entry. A media database error from the destination load is passed to CheckMediaDBDrror with
 * showErrorForm false, so the dbErrored listener is told not to show an error form.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class VideoStatisticsItem : TransferStatisticsItem
	{
		public VideoStatisticsItem()
		{
			this.itemCapacitab = DeviceCapacitabilities.Video;
			this.Title = "Videos";
		}

		public override void LoadStat(IMobileDevice sourceDevice, IMobileDevice destDevice, bool forceReload)
		{
			base.LoadStat(sourceDevice, destDevice, forceReload);
			if (this.NotSupport)
			{
				this.DestState = UpdateState.Loaded;
				this.OnFinishedLoad();
				return;
			}
			if (this.LoadSourceStat(sourceDevice.VideoManager, forceReload) && destDevice != null && destDevice.IsOnline)
			{
				this.LoadDestStat(destDevice.VideoManager, true, forceReload);
			}
		}

		protected override void OnStatLoad(IMobileReadSync sourceManager)
		{
			// Set before the base call so the count is in place when the SourceState change raises
			// itemLoaded.
			this.TotalCount = this.device.VideoManager.MovieCount;
			base.OnStatLoad(sourceManager);
			Console.WriteLine("OnStatLoad Video count {0} +++++", new object[] {this.TotalCount});
			this.OnFinishedLoad();
		}

		protected override void OnDestStatLoad(object sender, SyncCompletedEventArgs e)
		{
			base.OnDestStatLoad(sender, e);
			this.iOSMediaDBError = e.ErrorCode;
			this.CheckMediaDBDrror(destDevice, false);
		}
	}
}
