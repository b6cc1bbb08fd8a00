/*
 * Counts the installed user apps on the source device and checks whether the destination can take
 * them, as the Apps entry of the transfer statistics. LoadStat first compares the two devices'
 * platforms, then starts the base class's source and destination loads; once the source app list
 * is in, OnStatLoad counts it and reports the item finished.
 */
using System;
using ZALRELIN.Device;
using A;

namespace MobileTrans
{
    public class AppStatisticsItem : TransferStatisticsItem
    {
        public AppStatisticsItem()
        {
            this.itemCapacitab = DeviceCapacitabilities.AppManagable;
            this.Title = "Apps";
        }

        /// <summary>
        /// Counts apps that are not system apps and whose package name differs from the daemon's
        /// package name, ignoring case, so the daemon's own package is left out.
        /// </summary>
        private void GetUserAppsCount()
        {
            int count = 0;
            string endpoindName = string.Empty;
            if (this.device.DaemonManager != null)
            {
                endpoindName = this.device.DaemonManager.PackageName;
            }
            foreach (IDeviceAppItem info in this.device.AppManager.Applications)
            {
                if (!info.IsSystem && !string.Equals(info.PackageName, endpoindName, StringComparison.CurrentCultureIgnoreCase))
                {
                    count++;
                }
            }
            this.TotalCount = count;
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
            // Apps are compared only between devices of the same OS platform. A different platform
            // marks the item unsupported, and an offline destination leaves it as it is with no
            // load started.
            if (sourceDevice.AppManager != null && destDevice != null)
            {
                if (destDevice.IsOnline)
                {
                    if (destDevice.DeviceInfo.OSPlatform == sourceDevice.DeviceInfo.OSPlatform)
                    {
                        if (this.LoadSourceStat(sourceDevice.AppManager.Applications, forceReload) && destDevice != null && destDevice.IsOnline && destDevice.AppManager != null)
                        {
                            this.LoadDestStat(destDevice.AppManager.Applications, false, forceReload);
                        }
                    }
                    else
                    {
                        this.NotSupport = true;
                    }
                }
            }
            else
            {
                // With no app manager or no destination, a non-iOS source ends with NotSupport
                // true. For iOS the field is set first, so the setter below sees a change, ends
                // with NotSupport false and still raises the status update.
                bool flag = true;
                if (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS)
                {
                    flag = false;
                    this.notSupport = true;
                }
                this.NotSupport = flag;
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            // Counts before the base call, because setting SourceState to Loaded can already raise
            // itemLoaded and listeners should see the new count.
            this.GetUserAppsCount();
            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Apps count {0} +++++", new object[] {this.TotalCount});
            this.OnFinishedLoad();
        }
    }
}
