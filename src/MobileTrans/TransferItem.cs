/*
 * Holds one transferable entry: its ID, title, owning group ID and payload object, plus a step
 * state. Step changes are announced through a static event shared by every TransferItem instance.
 * Setting Step or FailToolTip raises that event with an ItemChangedEventArgs carrying the item's
 * ID and current step.
 */
using System;
using System.ComponentModel;

namespace MobileTrans
{
	public class TransferItem
	{
		#region field
		private int itemID;				// so transferItem’s ID
		private string itemTitle;		// so transferItem's title
		private int ownerID;			// groupID of this tansferItem
		private DetialStepStates step;	// Current selfState
		private string failToolTip;		// failStateToolTip to show,if selfState is failed
		private object transferObject;	// the tansfer object
		private string statusTextPrefix;
		#endregion

		/// <summary>
		/// Step is written to the field directly, so constructing an item raises no
		/// stateChangedNotify event; ProgressFinished starts as false.
		/// </summary>
		public TransferItem( int nItemID, string strTitle, int nOwnerID, object transferObj )
		{
			itemID = nItemID;
			itemTitle = strTitle;
			ownerID = nOwnerID;
			step = DetialStepStates.Normal;
			TransferObject = transferObj;
			ProgressFinished = false;
		}

		// to update transferlist's state
		public static event StateChangedHandler stateChangedNotify;

		/// <summary>
		/// The step setter is the only path that both stores a new state and notifies listeners.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[Browsable( false )]
		public DetialStepStates Step
		{
			get
			{
				return step;
			}
			set
			{
				// Assigning the same state again is ignored, so listeners see one event per real
				// transition.
				if ( step != value )
				{
					step = value;
					UpdateStepState();
				}
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string StatusTextPrefix
        {
            get { return statusTextPrefix; }
            set
            {
                // Only a changed prefix is stored and passed on to UpdateStatusText.
                if (statusTextPrefix != value)
                {
                   statusTextPrefix = value;
                   UpdateStatusText();
                }
            }
        }

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[Browsable( false )]
		public string FailToolTip
		{
			get
			{
				return failToolTip;
			}
			set
			{
				// There is no change check here, so every assignment raises the event, even when
				// neither the tooltip nor the step has changed.
				failToolTip = value;
				// The event carries the current step, not the tooltip, so listeners must read
				// FailToolTip from the sender.
				UpdateStepState();
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public object TransferObject
		{
			get
			{
				return transferObject;
			}
			set
			{
				transferObject = value;
			}
		}

		/// <summary>
		/// ItemCaption and Title both return the same title field.
		/// </summary>
		public string ItemCaption
		{
			get
			{
				return itemTitle;
			}
		}

		public int ID
		{
			get
			{
				return itemID;
			}
		}
		public string Title
		{
			get
			{
				return itemTitle;
			}
		}

		public int OwnerID
		{
			get
			{
				return ownerID;
			}
		}

		/// <summary>
		/// Nothing in this class sets this flag after construction, so callers must set it
		/// themselves.
		/// </summary>
		public bool ProgressFinished { get; set; }

		private void UpdateStepState()
		{
			// The delegate is copied to a local so a handler removed between the null check and
			// the call cannot cause a null invocation.
			StateChangedHandler tmp = stateChangedNotify;
			if ( tmp != null )
				tmp( this, new ItemChangedEventArgs( ID, step ) );
		}

		private void UpdateStatusText()
		{
		}

		public void OnProgress( int percent )
		{
		}

		private void lbResult_SizeChanged( object sender, EventArgs e )
		{

		}
	}
}
