/*
 * Carries a media database error from a destination load to dbErrored listeners: the destination
 * device, the nonzero error code, and whether an error form should be shown, which the music item
 * sets and the video item clears. The values are fixed at construction.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class iTunesDBErrorEventArgs : EventArgs
    {
        private IMobileDevice destDevice;

        private int errorCode;

        private bool showErrorForm;

        public iTunesDBErrorEventArgs(IMobileDevice dstDevice, int error, bool showForm)
        {
            this.destDevice = dstDevice;
            this.errorCode = error;
            this.showErrorForm = showForm;
        }

        public IMobileDevice DestDevice
        {
            get
            {
                return this.destDevice;
            }
        }

        public int ErrorCode
        {
            get
            {
                return this.errorCode;
            }
        }

        public bool ShowErrorForm
        {
            get
            {
                return this.showErrorForm;
            }
        }
    }
}
