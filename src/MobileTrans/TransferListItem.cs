/*
 * Represents one group in a transfer list, linking a source and destination device with the shared
 * root task that drives the UI. Derived classes set up the group in Init and do the work in
 * Transfer. They report progress through ShowProgressStep, which forwards deltas to the root task
 * by group ID. Setting StepState pushes the matching group state to the root task's transfer UI on
 * the main thread. Once a group reaches Failed, further state changes are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MobileTrans.UI;
using ZALRELIN.Device;
using MonoMac.Foundation;

namespace MobileTrans
{
	/// <summary>
	/// TransferListItem对应于传输列表中的一条态传输的信息
	/// </summary>
	public class TransferListItem:NSObject
	{
		#region 字段
        protected int               groupID;			// 传输项ID
        string                      groupName;		// list name to show
        IList<TransferItem>         subItems;		// sub items of this list
        int                         totalCount;		// for Current Item show number 0f all Item	
        int                         progressValue;	// list progress bar's value
        StepStates                  stepState;		// to identify this list's state

        protected IMobileDevice     sourceDevice;	// source device of this list
        protected IMobileDevice     destDevice;		// dest   device of this list
        protected IRootTransferTask rootTask;		// global task for TransferListItem
        protected IAsyncTask        curTask;		// this TransferListItem's curTask if IAsyncTask support cancel
        /// <summary>
        /// The list type starts as None and is exposed read-only, so only derived classes can
        /// change it.
        /// </summary>
        protected TransferContent   listType = TransferContent.kTransferContent_None;// listType
        protected long              needSpace;		// sapce to need in this list,for bkup
		#endregion

		/// <summary>
		/// Init is virtual and called from this constructor, so a derived override runs before the
		/// derived constructor's body has set its own fields.
		/// </summary>
		public TransferListItem( int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask )
		{
            subItems = new List<TransferItem>();
            groupID = initialID;
            sourceDevice = srcDevice;
            destDevice = dstDevice;
            this.rootTask = rootTask;
			needSpace = 0;
			Init();
		}

		public event ProgressChangedEventHandler ItemProgressChanged;

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int TotalCount
		{
			get
			{
				return totalCount;
			}
			set
			{
				// A change here calls the parameterless UpdateProgress, not the overload that
				// reports to the root task.
				if ( totalCount != value )
				{
					totalCount = value;
					UpdateProgress();
				}
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int CurrentIndex
		{
			get
			{
				// Shares progressValue with ShowProgressStep, which adds to it directly without
				// going through this setter.
				return progressValue;
			}
			set
			{
				if ( progressValue != value )
				{
					progressValue = value;
					UpdateProgress();
				}
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public string GroupName
		{
			get
			{
				return groupName;
			}
			set
			{
				if ( groupName != value )
				{
					groupName = value;
				}
			}
		}

		public int GroupID
		{
			get
			{
				return groupID;
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public StepStates StepState
		{
			get
			{
				return stepState;
			}
			set
			{
				// Failed is terminal: once stepState is Failed, every later assignment is dropped,
				// so a group cannot leave the failed state.
				if ( stepState != value && stepState != StepStates.Failed )
				{
					stepState = value;
					
					// SetStepHint updates the transfer UI, so it runs through
					// NSObject.InvokeOnMainThread on the main thread.
					this.InvokeOnMainThread (delegate {
					    SetStepHint();
					});
                      
					
				}
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IList<TransferItem> SubItems
		{
			get
			{
				return subItems;
			}
		}

		public TransferContent ListType
		{
			get
			{
				return listType;
			}
		}

		public long NeedSpace
		{
			get
			{
				return needSpace;
			}
		}

		protected virtual void Init()
		{
		}

			
       

		/// <summary>
		/// Adds a delta rather than setting an absolute value. For example, with progressValue 3
		/// and step 2 it becomes 5, and rootTask.UpdateProgress(groupID, 2) receives the delta 2.
		/// </summary>
		protected void ShowProgressStep(int step)
		{
			progressValue += step;
			UpdateProgress( step );
		}

		private void UpdateProgress()
		{

		}

		/// <summary>
		/// Only the delta is sent to the root task, keyed by groupID, and nothing is sent when
		/// rootTask is null.
		/// </summary>
		protected virtual void UpdateProgress( int step )
		{
			if ( rootTask != null )
                rootTask.UpdateProgress( groupID, step );
		}

        /// <summary>
        /// The base returns false; derived groups override this to perform the transfer.
        /// </summary>
        public virtual bool Transfer()
        {
            return false;
        }

		public virtual void Cleanup()
		{
			
		}

		/// <summary>
		/// 取消传输，对于那些支持CancelSync功能的设备需要重写这个方法，如iPhone
		/// </summary>
		public virtual void Cancel()
		{
			// Only the task held in curTask is cancelled; with none set, Cancel does nothing.
			if ( curTask != null )
			{
				curTask.Cancel();
			}
		}

		/// <summary>
		/// Passes the original sender and arguments to ItemProgressChanged subscribers unchanged.
		/// </summary>
		protected virtual void OnSaveProgress( object sender, ProgressChangedEventArgs e )
		{
			if ( ItemProgressChanged != null )
				ItemProgressChanged( sender, e );
		}

		private void SetStepHint()
		{
           
            // Each StepStates value is mapped to a TransferGroupState for this group; any value
            // not listed leaves the UI unchanged.
            switch (stepState)
            {
                case StepStates.Normal:
                    // Every branch needs rootTask and its TransferUI to be non-null.
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.kTransferGroupState_Waiting);
                    break;
                case StepStates.Start:
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.kTransferGroupState_Transfering);
                    break;
                case StepStates.Loaded:
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.kTransferGroupState_Loaded);
                    break;
                case StepStates.Finish:
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.kTransferGroupState_Finished);
                    break;
                case StepStates.Loading:
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.kTransferGroupState_Loading);
                    break;
                case StepStates.Synchron:
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.kTransferGroupState_Synchroning);
                    break;
                case StepStates.Failed:
                    rootTask.TransferUI.SetGroupState(GroupID, TransferGroupState.kTransferGroupState_Failed);
                    break;
       
            }
		}

		private void lbProgress_SizeChanged( object sender, EventArgs e )
		{

		}
	}
}
