/*
 * Reports the source device's photo count and loads the destination's photo library, as the Photos
 * entry.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class PhotoStatisticsItem : TransferStatisticsItem
	{
		public PhotoStatisticsItem()
		{
			this.itemCapacitab = DeviceCapacitabilities.Photo;
			this.Title = "Photos";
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
			if (this.LoadSourceStat(sourceDevice.PhotoManager, forceReload) && destDevice != null && destDevice.IsOnline)
			{
				// needLoad true means the destination library is fully loaded before DestState
				// becomes Loaded.
				this.LoadDestStat(destDevice.PhotoManager, true, forceReload);
			}
		}

		protected override void OnStatLoad(IMobileReadSync sourceManager)
		{
			this.TotalCount = this.device.PhotoManager.PhotoCount;
			base.OnStatLoad(sourceManager);
			Console.WriteLine("OnStatLoad Photo count {0} +++++", new object[] {this.TotalCount});
			this.OnFinishedLoad();
		}

		protected override void OnDestStatLoad(object sender, SyncCompletedEventArgs e)
		{
			base.OnDestStatLoad(sender, e);
			// The code goes into the photo-only field rather than iOSMediaDBError, so no dbErrored
			// event is raised for photos.
			this.iOSPhotoDBError = e.ErrorCode;
		}

		private int iOSPhotoDBError;
	}
}
