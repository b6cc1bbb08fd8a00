/*
 * Holds a device's calendar events and syncs them through the manager's session. Load sends a get
 * query for "event", and the response rebuilds the list from the returned nodes. Save gathers the
 * save task of each changed event into one multi-query task. The private powerState tracks
 * progress: Loading during either operation, Loaded on success, Error on a failed load and None
 * after Reset.
 */
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	public class CalendarEventList : DataItemList<CalendarEvent, ICalendarEvent>, ICalendarEventList
	{
		SyncState powerState;
    AndroidApps.CalendarManager calendarManager;

		internal CalendarEventList(AndroidApps.CalendarManager manager)
		{
      this.calendarManager = manager;
		}

		public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.All; } }
		public SyncState SyncState { get { return powerState; } }
		public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.ReadWrite; } }

		internal void Reset()
		{
			powerState = SyncState.None;
			ListClear();
		}

		#region IMobileListSync pattern
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			powerState = SyncState.Loading;
			return calendarManager.Session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("event")), loadResponse, completed, userState);
		}

		void loadResponse(object sender, IQResponseEventArgs e)
		{
			// On success the list is cleared before it is refilled, so events no longer on the
			// device disappear locally. AcceptChanges marks each new item as unchanged so the next
			// Save does not send it back.
			if (e.State == IQResponseType.response)
			{
				ListClear();
				CalendarEventResponse response = e.GetResponse<CalendarEventResponse>();
				if (response.items != null)
				{
					foreach (CalendarEventNode node in response.items)
					{
						CalendarEvent item = new CalendarEvent(calendarManager, node);
						ListAdd(item);
						item.AcceptChanges();
					}
				}
				powerState = SyncState.Loaded;
			}
			else
				powerState = SyncState.Error;
		}
		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return Save(completed, null, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			powerState = SyncState.Loading;
			MultiIQQueryTask task = new MultiIQQueryTask(calendarManager.Session, multiIQQueryHandler, allCompleted, userState);
			// Each changed event adds its own save task to the batch. The multi task reports each
			// item through itemCompleted and the whole batch through allCompleted.
			foreach (var item in GetChanges())
				task.Add(item.GetSaveTask(itemCompleted, userState));
			task.Start();

			return task;
		}

    void multiIQQueryHandler(object sender, SyncCompletedEventArgs e)
    {
    	// A failed or cancelled save leaves the state at Loading; only success moves it to Loaded.
    	if (e.Result == SyncResult.Success)
    		powerState = SyncState.Loaded;
    }
		#endregion

		#region ICalendarEventList pattern
		public ICalendarEvent Add()
		{
			var evt = new CalendarEvent(calendarManager);
			base.Add(evt);
			return evt;
		}

		#region ICalendarEventList members
		ICalendarEvent ICalendarEventList.Find(int id)
		{
			return Find(id);
		}

		/// <summary>
		/// This is a linear search by Id. It returns the first match, or null when no event has
		/// that Id.
		/// </summary>
		public CalendarEvent Find(int id)
		{
			foreach (CalendarEvent item in this)
			{
        if (item.Id == id)
          return item;
			}
			return null;
		}
    #endregion
		#endregion

		#region ICalendarEventList Members

		ICalendarEvent ICalendarEventList.this[int index] {
			get { return  base[index]; }
		}

		void ICalendarEventList.Clear()
		{
			base.Clear();
		}

		bool ICalendarEventList.Remove(ICalendarEvent item)
		{
			return base.Remove(item);
		}

		void ICalendarEventList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		#endregion

		#region IMobileReadSync members
    int IMobileReadSync.SyncVersion { get { return base.SyncVersion; } }
		#endregion
	}
}
