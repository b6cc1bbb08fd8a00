/*
 * Carries an item's ID and step state as read-only event data, built by TransferItem whenever it
 * reports a state change.
 */
using System;

namespace MobileTrans
{
	public class ItemChangedEventArgs : EventArgs
	{
		private int itemID;
		private DetialStepStates itemState;

		public ItemChangedEventArgs( int nID, DetialStepStates state )
		{
			itemID = nID;
			itemState = state;
		}

		public int ItemID
		{
			get
			{
				return itemID;
			}
		}

		public DetialStepStates ItemState
		{
			get
			{
				return itemState;
			}
		}
	}
}
