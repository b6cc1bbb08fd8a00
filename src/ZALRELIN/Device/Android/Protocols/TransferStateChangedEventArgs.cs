/*
 * Pairs a transfer item with its state before and after a change, for state-change event handlers;
 * all three values are fixed at construction and exposed read-only.
 */
using System;

namespace ZALRELIN.Device.Android.Protocols
{
    public class TransferStateChangedEventArgs : EventArgs
    {
        private TransferItem item;
        private TransferState oldState;
        private TransferState newState;

        public TransferStateChangedEventArgs(TransferItem item, TransferState oldState, TransferState newState)
        {
            this.item = item;
            this.oldState = oldState;
            this.newState = newState;
        }

        public TransferItem Item
        {
            get { return this.item; }
        }

        public TransferState OldState
        {
            get { return this.oldState; }
        }

        public TransferState NewState
        {
            get { return this.newState; }
        }
    }
}
