/*
 * Loads the source device's call log to report its size and checks that the destination has a call
 * manager, as the Call logs entry of the transfer statistics. A missing call manager on either
 * side marks the item unsupported.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class CalllogStatisticsItem : TransferStatisticsItem
    {
        public CalllogStatisticsItem()
        {
            this.itemCapacitab = DeviceCapacitabilities.CallLog;
            this.Title = "Call logs";
        }

        public override void LoadStat(IMobileDevice sourceDevice, IMobileDevice destDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, destDevice, forceReload);
            if (this.NotSupport)
            {
                this.DestState = UpdateState.Loaded;
                this.SourceState = UpdateState.Loaded;
                this.OnFinishedLoad();
                return;
            }
            if (sourceDevice.CallManager != null)
            {
                if (this.LoadSourceStat(sourceDevice.CallManager.CallLog, forceReload) && destDevice != null && destDevice.IsOnline)
                {
                    if (destDevice.CallManager != null)
                    {
                        // needLoad is false, so unless forceReload is set the destination log is
                        // not loaded and only its write support is checked.
                        this.LoadDestStat(destDevice.CallManager.CallLog, false, forceReload);
                    }
                    else
                    {
                        this.NotSupport = true;
                    }
                }
            }
            else
            {
                this.NotSupport = true;
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            // Set before base.OnStatLoad so the count is in place when the SourceState change
            // raises itemLoaded.
            this.TotalCount = this.device.CallManager.CallLog.Count;
            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Call count {0} +++++", new object[] {this.TotalCount});
            this.OnFinishedLoad();
        }
    }
}
