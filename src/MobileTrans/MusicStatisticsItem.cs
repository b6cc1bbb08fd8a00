/*
 * Reports the source device's music count and loads the destination's music library, recording any
 * media database error from that load. The error goes to CheckMediaDBDrror with showErrorForm
 * true, so the dbErrored listener is asked to show an error form.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class MusicStatisticsItem : TransferStatisticsItem
	{
		public MusicStatisticsItem()
		{
			this.itemCapacitab = DeviceCapacitabilities.Music;
			this.Title = "Musics";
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
			if (this.LoadSourceStat(sourceDevice.MusicManager, forceReload) && destDevice != null && destDevice.IsOnline)
			{
				this.LoadDestStat(destDevice.MusicManager, true, forceReload);
			}
		}

		protected override void OnStatLoad(IMobileReadSync sourceManager)
		{
			if (this.device != null)
			{
				this.TotalCount = this.device.MusicManager.Musics.Count;
			}
			base.OnStatLoad(sourceManager);
			Console.WriteLine("OnStatLoad Music count {0} +++++", new object[] {this.TotalCount});
			this.OnFinishedLoad();
		}

		protected override void OnDestStatLoad(object sender, SyncCompletedEventArgs e)
		{
			// The base call marks the destination loaded and can raise itemLoaded before the error
			// code is stored and checked.
			base.OnDestStatLoad(sender, e);
			this.iOSMediaDBError = e.ErrorCode;
			this.CheckMediaDBDrror(destDevice, true);
		}
	}
}
