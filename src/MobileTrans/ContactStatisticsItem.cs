/*
 * Reports how many contacts the source device holds and checks the destination's contact manager
 * for write support, as the Contacts entry. A null ContactManager on either side is caught by
 * LoadSourceStat or LoadDestStat, and both mark the item unsupported.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class ContactStatisticsItem : TransferStatisticsItem
    {
        public ContactStatisticsItem()
        {
            this.itemCapacitab = DeviceCapacitabilities.Contact;
            this.Title = "Contacts";
        }

        public override void LoadStat(IMobileDevice sourceDevice, IMobileDevice destDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, destDevice, forceReload);
            // Only DestState is set here, because whenever the base LoadStat leaves the item
            // unsupported it has already set SourceState to Loaded.
            if (this.NotSupport)
            {
                this.DestState = UpdateState.Loaded;
                this.OnFinishedLoad();
                return;
            }
            if (this.LoadSourceStat(sourceDevice.ContactManager, forceReload) && destDevice != null && destDevice.IsOnline)
            {
                this.LoadDestStat(destDevice.ContactManager, false, forceReload);
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            this.TotalCount = this.device.ContactManager.Contacts.Count;
            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Contact count {0} +++++", new object[] {this.TotalCount});
            this.OnFinishedLoad();
        }
    }
}
