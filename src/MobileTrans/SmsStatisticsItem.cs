/*
 * Reports the number of text messages on the source device, as the Text messages entry. Once the
 * thread list is loaded, OnStatLoad loads each thread's messages in turn, blocking until each one
 * is done, and only then reads the message total. A missing SmsManager on either device marks the
 * item unsupported.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class SmsStatisticsItem : TransferStatisticsItem
    {
        public SmsStatisticsItem()
        {
            this.itemCapacitab = DeviceCapacitabilities.Sms;
            this.Title = "Text messages";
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
            if (sourceDevice.SmsManager != null)
            {
                if (this.LoadSourceStat(sourceDevice.SmsManager.Threads, forceReload) && destDevice != null && destDevice.IsOnline)
                {
                    if (destDevice.SmsManager != null)
                    {
                        // Only the destination's thread list is checked for write support; its
                        // messages are not loaded unless forceReload is set.
                        this.LoadDestStat(destDevice.SmsManager.Threads, false, forceReload);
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
            Console.WriteLine("OnStatLoad");
            // Loops over a copy of the thread collection rather than the live collection while the
            // loads run.
            ISmsThread[] ary = new ISmsThread[this.device.SmsManager.Threads.Count];
            this.device.SmsManager.Threads.CopyTo(ary, 0);
            foreach (var thread in ary)
            {
                if (thread.Items.SyncState != SyncState.Loaded)
                {
                    IAsyncTask task = thread.Items.Load(null, null);
                    if (task != null)
                    {
                        // The running task is kept in loadTask while waiting so CancelTask can
                        // clear it. WaitDone blocks this callback until the thread's messages are
                        // in.
                        this.loadTask = task;
                        task.WaitDone();
                        this.loadTask = null;
                    }
                }
            }
            this.TotalCount = this.device.SmsManager.SMSCount;
            base.OnStatLoad(sourceManager);
            Console.WriteLine("OnStatLoad Sms count {0} +++++", new object[] {this.TotalCount});
            this.OnFinishedLoad();
        }
    }
}
