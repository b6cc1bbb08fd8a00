/*
 * Holds one device's call-log items and moves them to and from the device, tracking progress in a
 * SyncState. Load sends the call-log query through CallLogLoader. The response handler then
 * rebuilds the list from the returned nodes and marks each item unchanged. Save collects a sync
 * task for every changed item into one MultiIQQueryTask, and its completion handler sets the state
 * back to Loaded on success.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
	internal class CallLogList : DataItemList<CallLogItem, ICallItem>, ICallItemList
	{
		private AndroidCallManager owner;
		private SyncState state;

		public CallLogList(AndroidCallManager owner)
		{
			this.owner = owner;
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
		}

		public SyncState SyncState
		{
			get { return this.state; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.None | MobileSyncSupports.ReadWrite; }
		}

		internal void ResetSync()
		{
			this.state = SyncState.None;
			this.ListClear();
		}

		public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
		{
			this.state = SyncState.Loading;

			// The state stays Loading until CallLogResponseHandler runs.
			return CallLogLoader.LoadCallLogs(this.owner.Session, this.CallLogResponseHandler, callback, userState);
		}

		private void CallLogResponseHandler(Object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				// Only a successful response clears the list; on failure, the old items stay and
				// the state becomes Error.
				this.ListClear();

				CallLogResponse response = e.GetResponse<CallLogResponse>();
				if (response.items != null)
				{
					foreach (CallLogNode info in response.items)
					{
						CallLogItem call = new CallLogItem(this.owner, info);
						this.ListAdd(call);
						// AcceptChanges runs after ListAdd so that items that came from the device
						// are not reported as changes by the next Save.
						call.AcceptChanges();
					}
				}

				this.state = SyncState.Loaded;
			}
			else
			{
				this.state = SyncState.Error;
			}
		}

		public IAsyncTask Save(SyncCompletedHandler callback, Object userState)
		{
			return this.Save(callback, null, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, Object userState)
		{
			this.state = SyncState.Saving;

			MultiIQQueryTask task = new MultiIQQueryTask(this.owner.Session, this.SaveCompletedHandler, allCompleted, userState);

			foreach (CallLogItem call in this.GetChanges())
			{
				// Each item's task gets the per-item callback, while allCompleted reports the
				// whole batch.
				task.Add(call.CreateSyncTask(callback, userState));
			}

			task.Start();

			return task;
		}

		private void SaveCompletedHandler(Object sender, SyncCompletedEventArgs e)
		{
			// On failure, the state is left at Saving.
			if (e.Result == SyncResult.Success)
			{
				this.state = SyncState.Loaded;
			}
		}

		public ICallItem Add(String number, DateTime time, TimeSpan duration, CallType calltype)
		{
			// The new item gets a random Id at creation, so FindById can find it before it is
			// saved.
			CallLogItem call = new CallLogItem(this.owner, number, time, duration, calltype);
			this.Add(call);
			return call;
		}

		public CallLogItem FindById(int id)
		{
			// This is a linear scan that returns the first item with a matching Id, or null if
			// there is none.
			foreach (CallLogItem call in this)
			{
				if (call.Id == id)
				{
					return call;
				}
			}

			return null;
		}



		#region ICallItemList

		ICallItem ICallItemList.Find(int id)
		{
			return this.FindById(id);
		}

		ICallItem ICallItemList.this[int index]
		{
			get { return this[index]; }
		}

		void ICallItemList.Clear()
		{
			this.Clear();
		}

		bool ICallItemList.Remove(ICallItem item)
		{
			return this.Remove(item);
		}

		void ICallItemList.RemoveAt(int index)
		{
			this.RemoveAt(index);
		}

		#endregion

		#region IMobileReadSync Members


		int IMobileReadSync.SyncVersion
		{
			get { return this.SyncVersion; }
		}

		#endregion
	}
}
