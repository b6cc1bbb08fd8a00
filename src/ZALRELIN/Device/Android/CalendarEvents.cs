/*
 * Models device calendars and the list that holds them. A Calendar wraps a CalRecord and is either
 * built from a device node or created new with a random local id. The calendar's item state
 * decides which request GetSaveTask builds: add, update or remove, each a set query that carries
 * the record converted to a node. CalendarList loads with a get query for "calendar" and rebuilds
 * itself from the response. Its Save combines the task of each changed calendar into one
 * multi-query task, and powerState moves through None, Loading, Loaded and Error as in the event
 * list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	public class Calendar : DataItem<Calendar.CalRecord>, ICalendar
	{
		AndroidApps.CalendarManager calendarManager;

		internal Calendar(AndroidApps.CalendarManager manager)
		{
      this.calendarManager = manager;
			// Random is not thread safe, so the shared generator is locked while the new calendar
			// draws its temporary id.
			lock (idGenerator) { base.Record.id = idGenerator.Next(); }
		}

		private static readonly Random idGenerator = new Random();

		internal Calendar(AndroidApps.CalendarManager manager, CalendarNode node)
		{
      this.calendarManager = manager;
			// A calendar built from a node takes the device's id instead of a random one.
			base.Record.FromNode(node);
		}

		public int Id { get { return base.Record.id; } }
		public string Name {
			get { return base.Record.name; }
			set { base.Record.name = value; }
		}

		public string AccountType { get { return base.Record.accounttype; } }
		public string AccountName { get { return base.Record.accountname; } }

		#region IMobileItemSync pattern
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			// GetSaveTask returns null for an unchanged calendar or for one settled locally, and
			// in that case nothing starts and null is returned.
			IQQueryTask task = GetSaveTask(completed, userState);
			if (task != null)
				task.Start(calendarManager.Session);
			return task;
		}

		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			switch (base.ItemState)
			{
				case DataItemState.Added:
					return getIQQueryTask(MediaAction.add, saveResponse, completed, userState);

				case DataItemState.Deleted:
					// A deleted calendar with Id 0 needs no request. Its changes are accepted at
					// once, completion is reported as a successful delete, and null is returned.
					if (Id != 0)
						return getIQQueryTask(MediaAction.remove, null, completed, userState);
					else
					{
						AcceptChanges();
						if (completed != null)
							completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
					}
					break;

				case DataItemState.Modified:
					return getIQQueryTask(MediaAction.update, saveResponse, completed, userState);
			}
			return null;
		}

		IQQueryTask getIQQueryTask(MediaAction action, IQResponseEventHandler handler, SyncItemCompletedHandler completed, object userState)
		{
			// ToNode receives the current state, so a remove carries only the id, while an add or
			// update also carries the name and account fields.
			IQPacket packet = new IQPacket(IQPacketType.set, new CalendarQuery(action, Record.ToNode(ItemState)));
			return new DataItemIQQueryTask(this, packet, handler, completed, userState);
		}

		void saveResponse(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				CalendarResponse response = e.GetResponse<CalendarResponse>();
				if (response.items != null)
				{
					foreach (CalendarNode node in response.items)
					{
						// Only the first returned node is examined. When its id and oldid are
						// nonzero, its id replaces the local one. For example, a new calendar
						// holding random id 12345 takes the id given in the response.
						if (node.id != 0 && node.oldid != 0 && node.id != 0)
							base.Record.id = node.id;
						break;
					}
				}
			}
		}
		#endregion

		#region CalRecord
		public class CalRecord : DataRecord
		{
			public int id;
			public string name;
			public string accounttype;
			public string accountname;

			public CalRecord()
			{}

			public void FromNode(CalendarNode node)
			{
				this.id = node.id;
				this.name = node.calendarname;
				this.accountname = node.accountname;
				this.accounttype = node.accounttype;
			}

			public CalendarNode ToNode(DataItemState state)
			{
				CalendarNode node = new CalendarNode();
				node.id = id;
				if (state == DataItemState.Added || state == DataItemState.Modified)
				{
					node.calendarname = name;
					node.accountname = accountname;
					node.accounttype = accounttype;
				}
				return node;
			}
		}
		#endregion
	}

	public class CalendarList : DataItemList<Calendar,ICalendar>, ICalendarList
	{
    AndroidApps.CalendarManager calendarManager;
		SyncState powerState;

		internal CalendarList(AndroidApps.CalendarManager manager)
		{
			this.calendarManager = manager;
		}

		public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.All; } }
		public SyncState SyncState { get { return powerState;	} }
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
			return calendarManager.Session.SendIQPacket(new IQPacket(IQPacketType.get, new IQQuery("calendar")), loadResponse, completed, userState);
		}

		void loadResponse(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				// Clearing first means calendars missing from the response drop out of the list.
				ListClear();

				CalendarResponse response = e.GetResponse<CalendarResponse>();
				if (response.items != null)
				{
					foreach (CalendarNode node in response.items)
					{
						Calendar item = new Calendar(calendarManager, node);
						ListAdd(item);
						item.AcceptChanges();
					}
				}
				powerState = SyncState.Loaded;
			}
			else
				powerState = SyncState.Error;
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			powerState = SyncState.Loading;
			MultiIQQueryTask task = new MultiIQQueryTask(calendarManager.Session, multiIQQueryHandler, allCompleted, userState);
			// The task of each changed calendar joins one batch, and the whole batch starts
			// together. Results for each item go to itemCompleted.
			foreach (var cal in GetChanges())
				task.Add(cal.GetSaveTask(itemCompleted, userState));
			task.Start();

			return task;
		}

		void multiIQQueryHandler(object sender, SyncCompletedEventArgs e)
		{
			// Any result other than success leaves the state at Loading.
			if (e.Result == SyncResult.Success)
				powerState = SyncState.Loaded;
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
		{
			return Save(allCompleted, null, userState);
		}
		#endregion

		#region ICalendarList pattern
		public ICalendar Add()
		{
			var cal = new Calendar(calendarManager);
			base.Add(cal);
			return cal;
		}

		/// <summary>
		/// Returns the first calendar whose Id matches, or null if none does.
		/// </summary>
		public ICalendar Find(int id)
		{
			foreach (Calendar cal in this)
			{
				if (cal.Id == id)
					return cal;
			}
			return null;
		}

		#region ICalendarList Members

		ICalendar ICalendarList.this[int index] {
			get { return base[index]; }
		}

		void ICalendarList.Clear()
		{
			base.Clear();
		}

		bool ICalendarList.Remove(ICalendar item)
		{
			return base.Remove(item);
		}

		void ICalendarList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		#endregion

		#region IMobileReadSync members
    int IMobileReadSync.SyncVersion { 	get { return base.SyncVersion; }	}
		#endregion
		#endregion
	}
}
