/*
 * Models Android calendar events, with their reminders and attendees, as change-tracked data
 * items, converts them to and from protocol nodes, and builds IQ tasks that push additions,
 * updates and removals to the device. A CalendarEvent keeps its fields in a CalRecord and owns two
 * child lists. Save picks add, update or remove from the item state and sends the event node
 * together with only the changed children. The Response handler then copies device-assigned ids
 * back onto the event and its children before accepting all changes. Items created locally get a
 * random id from a per-class generator, while items loaded from nodes are accepted at once so they
 * start out unchanged.
 */
using System;
using System.Collections.Generic;
using AndroidApps;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
	#region CalendarEvent
	public class CalendarEvent : DataItem<CalendarEvent.CalRecord>, ICalendarEvent, IMobileItemSync
	{
		/// <summary>
		/// Supplies the Session that Save starts its task on.
		/// </summary>
		private CalendarManager _manager;
		private CalendarReminderList reminders;
		private CalendarAtteneesList attendees;
		private static readonly Random idRandom = new Random();

		internal CalendarEvent(CalendarManager manager, CalendarEventNode node)
		{
			this._manager = manager;
			// Fills the record from the node; each child list then builds and accepts its own
			// items from the node's arrays.
			this.Record.FromNode(node);

			this.reminders = new CalendarReminderList(node.reminders);
			this.attendees = new CalendarAtteneesList(node.attendees);
		}

		internal CalendarEvent(CalendarManager manager)
		{
			this._manager = manager;
			// A null array gives an empty list, so a new event starts with no reminders or
			// attendees.
			this.reminders = new CalendarReminderList(null);
			this.attendees = new CalendarAtteneesList(null);

			// Events created in quick succession draw from one shared generator, so their ids
			// differ.
			this.Record.id = idRandom.Next();
			this.Record.duration = TimeSpan.Zero;
		}

		public int Id
		{
			get { return this.Record.id; }
		}

		public String Title
		{
			get { return this.Record.name; }
			set { this.Record.name = value; }
		}

		public String Place
		{
			get { return this.Record.place; }
			set { this.Record.place = value; }
		}

		public String Description
		{
			get { return this.Record.desc; }
			set { this.Record.desc = value; } 
		}

		public DateTime StartTime
		{
			get { return this.Record.starttime; }
			set { this.Record.starttime = value; } 
		}

		public DateTime EndTime
		{
			get { return this.Record.endtime; } 
			set { this.Record.endtime = value; }
		}

		public TimeSpan Duration
		{
			get { return this.Record.duration; }
			set { this.Record.duration = value; }
		}

		public String TimeZone
		{
			get { return this.Record.timezone; }
			set { this.Record.timezone = value; }

		}

		public CalendarEventRepeatType Repeat
		{
			get { return this.Record.repeat; }
			set { this.Record.repeat = value; }
		}

		public DateTime RepeatUtilTime
		{
			get { return this.Record.repeatuntiltime; }
			set { this.Record.repeatuntiltime = value; }
		}

		public String AccountName
		{
			get { return this.Record.accountname; }
			set { this.Record.accountname = value; }
		}

		public String AccountType
		{
			get { return this.Record.accounttype; }
			set {  this.Record.accounttype = value; }
		}

		/// <summary>
		/// Invite and Notes have no field in CalRecord: reads return String.Empty and writes are
		/// discarded, so neither value ever reaches ToNode.
		/// </summary>
		public String Invite
		{
			get { return String.Empty; }
			set {} 
		}

		public String Notes
		{
			get { return String.Empty; }
			set {}
		}

		public Int32 CalendarId
		{
			get { return this.Record.calendarid; }
			set { this.Record.calendarid = value; }
		}

		public String CalendarName
		{
			get { return this.Record.calendarname; }
			set { this.Record.calendarname = value; }
		}

		public CalendarEventStatus Status
		{
			get { return this.Record.status; }
			set { this.Record.status = value; }
		}

		public Boolean HasAlarm
		{
			// The record keeps an int, and any nonzero value reads as true. For example, a node
			// value of 2 reads as true and is stored back as 1 once the setter runs.
			get { return ((this.Record.hasalarm == 0) ? false : true); }
			set { this.Record.hasalarm = (value ? 1 : 0); }
		}

		public CalendarEventVisibility Visibility
		{
			// A direct cast, so numbers with no named enum member pass through unchanged both
			// ways.
			get { return (CalendarEventVisibility)this.Record.visibility; }
			set { this.Record.visibility = (int)value; }
		}

		public Boolean AllDay
		{
			get { return ((this.Record.allday == 0) ? false : true); }
			set { this.Record.allday = (value ? 1 : 0); }
		}

		public CalendarEventTransparency IsTransparency
		{
			get { return (CalendarEventTransparency)this.Record.transparency; }
			set { this.Record.transparency = (int)value; }
		}

		public ICalendarReminderList Reminders
		{
			get { return this.reminders; }
		}

		public ICalendarAttendeeList Attendees
		{
			get { return this.attendees; }
		}

		/// <summary>
		/// GetSaveTask can return null (an unchanged item, or a deletion that needs no round trip);
		/// then nothing is started and null is returned, so callers must allow for a null task.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, Object userState)
        {
            IQQueryTask task = this.GetSaveTask(completed, userState);

            if (task != null)
                task.Start(this._manager.Session); 

            return task;
        }

        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, Object userState)
        {
            // Added maps to add and Modified maps to update, both with Response as the handler.
            // Deleted maps to remove with no handler from this class. Any other state falls
            // through to null.
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    return this.BuildNewTask(
                        MediaAction.add, this.Response, completed, userState);
                case DataItemState.Deleted:
                    {
                        if (this.Id != 0)
                            return this.BuildNewTask(
                                MediaAction.remove, null, completed, userState);
                        else
                        {
                            // With an id of 0 nothing is sent: the deletion is accepted locally,
                            // completed (if given) runs right away with Success, code 0 and the
                            // Delete action, and the break leads to the null return.
                            this.AcceptChanges();
                            if(completed != null)
                                completed(this, new SyncItemCompletedEventArgs(
                                    userState, this, SyncResult.Success, 0, 
                                    String.Empty, SyncItemAction.Delete));
                        }
                        break;
                    }
                case DataItemState.Modified:
                    return this.BuildNewTask(
                        MediaAction.update, this.Response, completed, userState);
            }
            return null;   
        }

        private IQQueryTask BuildNewTask(MediaAction action,
            IQResponseEventHandler response, SyncItemCompletedHandler completed,
            Object userState)
        {
            // ToNode runs here, so the packet captures the event as it stands when the task is
            // built; edits made before Start are not included.
            IQPacket iq = new IQPacket(IQPacketType.set,
                new CalendarEventQuery(action, this.ToNode()));
            return new DataItemIQQueryTask(this, iq, response, completed,
                userState);
        }

        /// <summary>
        /// Nothing happens unless the state is a response, so on failure the event and its children
        /// keep their Added or Modified state and a later Save builds the same kind of task again.
        /// </summary>
        void Response(Object sender, IQResponseEventArgs e)
        {
            // get id from the response
            if (e.State == IQResponseType.response)
            {                                                 
                CalendarEventResponse calendarEvents = e.GetResponse<
                    CalendarEventResponse>();

                if (calendarEvents.items != null)
                {
                    foreach (CalendarEventNode calendarEvent in calendarEvents.items)
                    {
                        if (calendarEvent.id != 0)
                        {
                            // For example, a new event saved with local id 12345 that comes back
                            // with id 87 and oldid 12345 now reports Id 87.
                            if (calendarEvent.oldid != 0 && calendarEvent.id != 0)
                            {
                                this.Record.id = calendarEvent.id;
                            }

                            // Each returned reminder that carries an oldid is looked up by that
                            // local id and given the device's id; attendees are handled the same
                            // way below.
                            foreach (CalendarReminderNode reminder in calendarEvent.reminders)
                            {
                                if (reminder.oldid != 0)
                                {
                                    CalendarReminderItem i = this.reminders.Find(reminder.oldid);
                                    i.Record.id = reminder.id;
                                }
                            }

                            foreach (CalendarAttendeeNode attendee in calendarEvent.attendees)
                            {
                                if (attendee.oldid != 0)
                                {
                                    CalendarAttendeeItem i = this.attendees.Find(attendee.oldid);
                                    i.Record.id = attendee.id;
                                }
                            }

                        }
                    }
                }
                // The children are accepted before the event itself, and only after all ids have
                // been copied.
                this.reminders.AcceptChanges();
                this.attendees.AcceptChanges();
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// The event node always carries the id. Reminder and attendee arrays are attached only for
        /// Added or Modified, and only with the children that GetSubChanges returns for that state.
        /// For a deletion the node holds just the id.
        /// </summary>
        public CalendarEventNode ToNode()
        {
            CalendarEventNode node = this.Record.ToNode(this.ItemState);
            switch (this.ItemState)
            {
                case DataItemState.Added:
                case DataItemState.Modified:
                    node.reminders = this.reminders.ToNode(this.ItemState);
                    node.attendees = this.attendees.ToNode(this.ItemState);
                    break;
            }
            return node;
        }

		#region DataRecord
		/// <summary>
		/// Plain field holder mirroring CalendarEventNode. Repeat and status are cast between two
		/// enum types, so the conversion depends on their numeric values matching.
		/// </summary>
		public class CalRecord : DataRecord
		{
			public int id;
			public String name;
			public DateTime starttime;
			public DateTime endtime;
			public DateTime repeatuntiltime;
			public String place;
			public String desc;
			public CalendarEventRepeatType repeat;
			public String accountname;
			public String accounttype;
			public int calendarid;
			public String calendarname;
			public int allday;
			public int hasalarm;
			public CalendarEventStatus status;
			public int visibility;
			public String timezone;
			public TimeSpan duration;
			public int transparency;

			public CalRecord()
			{ }

			public void FromNode(CalendarEventNode node)
			{
				this.id						= node.id;
				this.name					= node.name;
				this.place					= node.place;
				this.desc					= node.desc;
				this.calendarid				= node.calendarid;
				this.calendarname			= node.calendarname;
				
				// FromUnixSeconds reads Unix seconds or milliseconds (values above 1e10), so the
				// milliseconds that ToNode sends read back the same.
				this.starttime				= ConvertHelper.FromUnixSeconds(node.starttime);
				this.endtime				= ConvertHelper.FromUnixSeconds(node.endtime);

				this.repeat					= (CalendarEventRepeatType)node.repeat;
				// Copied as a DateTime as it stands, unlike start and end, which go through the
				// Unix-time helpers.
				this.repeatuntiltime		= node.repeatuntiltime;
				this.accountname			= node.accountname;
				this.accounttype			= node.accounttype;
				this.allday					= node.allday;
				this.hasalarm				= node.hasalarm;
				this.visibility				= node.visibility;

				this.status					= (CalendarEventStatus)node.status;
				this.timezone				= node.timezone;
				// Parsed from the node's duration text here, and written back with FormatDuration
				// in ToNode.
				this.duration				= ConvertHelper.ParseDuration(node.duration);
				this.transparency			= node.transparency;
			}

			public CalendarEventNode ToNode(DataItemState state)
			{
				CalendarEventNode node		= new CalendarEventNode();
				// Only the id is set for states other than Added and Modified; every other field
				// is left at its default.
				node.id						= this.id;
                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        node.name = this.name;
				        node.place = this.place;
				        node.desc = this.desc;
				        node.calendarid = this.calendarid;
				        node.calendarname = this.calendarname;
				        
				        // Times are always sent as Unix milliseconds.
				        node.starttime = ConvertHelper.ToUnixMilliseconds(this.starttime);
				        node.endtime = ConvertHelper.ToUnixMilliseconds(this.endtime); 
				        
				        node.repeat = (EventRepeatType)this.repeat;
				        node.repeatuntiltime = this.repeatuntiltime;
				        node.accountname = this.accountname;
				        node.accounttype = this.accounttype;
				        node.allday = this.allday;
				        node.hasalarm = this.hasalarm;
				        node.visibility = this.visibility;
				        
				        node.status = (EventStatus)this.status;
				        node.timezone = this.timezone;
				        node.duration = ConvertHelper.FormatDuration(this.duration);
				        node.transparency = this.transparency;
                        break;
                }
				return node;
			}
		}

		#endregion
	}
	#endregion

    #region CalendarReminderItem
    public class CalendarReminderItem : DataItem<CalendarReminderItem.ReminderRecord>,
		ICalendarReminderItem
	{		
		private static readonly Random idRandom = new Random();

		public CalendarReminderItem(long minutes)
		{
			// The Response handler looks up this local id when a returned reminder carries it as
			// oldid, and then swaps in the device id.
			this.Record.id = idRandom.Next();
			this.Record.minutes = minutes;
		}

		public CalendarReminderItem(CalendarReminderNode node)
		{
			this.Record.FromNode(node);
		}

		public int Id
		{
			get { return this.Record.id; }
		}

		public long Minutes
		{
			get { return this.Record.minutes; }
			set { this.Record.minutes = value; }
		}

        public CalendarReminderNode ToNode()
        {
            CalendarReminderNode node = new CalendarReminderNode();
            node.id = this.Id;
            // Added sets the Add flag and sends minutes. Modified sends minutes with no state
            // flag. Deleted sets the Remove flag and sends only the id. Any other state sends only
            // the id.
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    node.state = DataUpdateState.Add;
                    node.minutes = this.Minutes;
                    break;
                case DataItemState.Modified:
				    node.minutes = this.Minutes;
                    break;
                case DataItemState.Deleted:
                    node.state = DataUpdateState.Remove;
                    break;
            }
            return node;
        }

        #region ReminderRecord
		public class ReminderRecord   : DataRecord
		{
			public int id;
			public long minutes;
	
			public ReminderRecord()
			{ }

			public void FromNode(CalendarReminderNode node)
			{
				this.id = node.id;
				this.minutes = node.minutes;
			}
		}
		#endregion
	}
	#endregion
	
	#region CalendarReminderList
	public class CalendarReminderList : DataItemList<CalendarReminderItem, ICalendarReminderItem>,
		ICalendarReminderList  	{

		/// <summary>
		/// Items loaded from nodes are accepted one by one, so they start out unchanged; a null
		/// array leaves the list empty.
		/// </summary>
		public CalendarReminderList(CalendarReminderNode[] nodes)
		{
			if (nodes != null)
			{
				foreach (CalendarReminderNode node in nodes)
				{
					CalendarReminderItem item = new CalendarReminderItem(node);
					// Loading uses ListAdd, while the public Add(minutes) goes through base.Add.
					base.ListAdd(item);
                    item.AcceptChanges();
				}
			}
		}

        /// <summary>
        /// Passes the owning event's state to GetSubChanges; when nothing matches, the result is an
        /// empty array rather than null.
        /// </summary>
        public CalendarReminderNode[] ToNode(DataItemState state)
        {
            List<CalendarReminderNode> nodes = new List<CalendarReminderNode>();
            foreach (CalendarReminderItem reminder in base.GetSubChanges(state))
                nodes.Add(reminder.ToNode());

            return nodes.ToArray();
        }

        /// <summary>
        /// The new item carries a fresh random id, which Response can later match by oldid; it is
        /// returned so the caller can change it further.
        /// </summary>
        public ICalendarReminderItem Add(long minutes)
        {
            CalendarReminderItem item = new CalendarReminderItem(minutes);
            base.Add((ICalendarReminderItem)item);
            return item;
        }

        #region ICalendarReminderList

        ICalendarReminderItem ICalendarReminderList.Find(int id)
        { return this.Find(id); }

        /// <summary>
        /// Linear scan that returns the first item with a matching Id, or null when none matches.
        /// </summary>
        public CalendarReminderItem Find(int id)
        {
            foreach (CalendarReminderItem item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

		/// <summary>
		/// The explicit interface members forward to the base list, so callers see interface-typed
		/// items.
		/// </summary>
		ICalendarReminderItem ICalendarReminderList.this[int index]
		{
			get { return base[index]; }
		}

		void ICalendarReminderList.Clear()
		{ base.Clear(); }

		Boolean ICalendarReminderList.Remove(ICalendarReminderItem item)
		{ return base.Remove(item); }

		void ICalendarReminderList.RemoveAt(int index)
		{ base.RemoveAt(index); }
		#endregion
	}
	#endregion
	
	#region CalendarAtteneesItem
	public class CalendarAttendeeItem : DataItem<CalendarAttendeeItem.AttendeeRecord>, 
		ICalendarAttendeeItem 
	{
		private static readonly Random idRandom = new Random();

		public CalendarAttendeeItem(String name, String email)
		{
			// Like reminders, a locally created attendee gets a random id that Response matches by
			// oldid and replaces with the device's id.
			this.Record.id = idRandom.Next();
			this.Record.name = name;
			this.Record.email = email;
		}

		public CalendarAttendeeItem(CalendarAttendeeNode node)
		{
			this.Record.FromNode(node);
		}

		public int Id
		{
			get { return this.Record.id; }
		}

		public String Name
		{
			get { return this.Record.name; }
			set	{ this.Record.name = value; }
		}

		public String Email
		{
			get { return this.Record.email; }
			set { this.Record.email = value; }
		}

        public CalendarAttendeeNode ToNode()
        {
            CalendarAttendeeNode node = new CalendarAttendeeNode();
            node.id = this.Id;
            // Added sets the Add flag and sends name and email. Modified sends both with no state
            // flag. Deleted sets the Remove flag with only the id. Any other state sends only the
            // id.
            switch (this.ItemState)
            {
                case DataItemState.Added:
                    node.state = DataUpdateState.Add;
                    node.name = this.Name;
                    node.email = this.Email;
                    break;
                case DataItemState.Modified:
                    {
                        node.name = this.Name;
                        node.email = this.Email;
                    }
                    break;
                case DataItemState.Deleted:
                    node.state = DataUpdateState.Remove;
                    break;
            }
            return node;
        }

        #region AttendeeRecord
		public class AttendeeRecord    : DataRecord
		{
			public int id;
			public String name;
			public String email;

			public AttendeeRecord()
			{ }

			public void FromNode(CalendarAttendeeNode node)
			{
				this.id = node.id;
				this.name = node.name;
				this.email = node.email;
			}
		}
		#endregion
	}
	#endregion
	
	#region CalendarAtteneesList
	public class CalendarAtteneesList : DataItemList<CalendarAttendeeItem, ICalendarAttendeeItem>,
		ICalendarAttendeeList
	{
		/// <summary>
		/// Each attendee built from a node is accepted straight after it is added; a null array
		/// leaves the list empty.
		/// </summary>
		public CalendarAtteneesList(CalendarAttendeeNode[] nodes)
		{
			if(nodes != null)
			{ 
				foreach(CalendarAttendeeNode node in nodes)
				{
					CalendarAttendeeItem item = new CalendarAttendeeItem(node);
					base.ListAdd(item);
                    item.AcceptChanges();
				}
			}
		}

        /// <summary>
        /// Only the attendees that GetSubChanges returns for the event's state are converted; the
        /// result is empty when there are none.
        /// </summary>
        public CalendarAttendeeNode[] ToNode(DataItemState state)
        {
            List<CalendarAttendeeNode> nodes = new List<CalendarAttendeeNode>();
            foreach (CalendarAttendeeItem attendee in base.GetSubChanges(state))
                nodes.Add(attendee.ToNode());

            return nodes.ToArray();
        }

        /// <summary>
        /// Returns the new item so the caller can keep editing it; its id stays the random local
        /// one until a save response replaces it.
        /// </summary>
        public ICalendarAttendeeItem Add(String name, String email)
        {
            CalendarAttendeeItem item = new CalendarAttendeeItem(name, email);
            base.Add((ICalendarAttendeeItem)item);
            return item;
        }

        #region ICalendarAttendeeList
        ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
        { return this.Find(id); }

        /// <summary>
        /// Returns the first attendee whose Id matches, or null; Response uses this to find local
        /// items by their old id.
        /// </summary>
        public CalendarAttendeeItem Find(int id)
        {
            foreach (CalendarAttendeeItem item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

		/// <summary>
		/// Forwards to the base indexer, typed as the interface.
		/// </summary>
		ICalendarAttendeeItem ICalendarAttendeeList.this[int index]
		{
			get { return base[index]; }
		}

		void ICalendarAttendeeList.Clear()
		{ base.Clear(); }

		Boolean ICalendarAttendeeList.Remove(ICalendarAttendeeItem item)
		{ return base.Remove(item); }

		void ICalendarAttendeeList.RemoveAt(int index)
		{ base.RemoveAt(index); }
		#endregion
	}
	#endregion
}
