/*
 * Keeps one Android device's calendars and calendar events, and gives both lists the device's
 * session. Reset returns both lists to an empty, unsynced state. ClearAll sends a set request with
 * the remove action for "event" media. Only after the device answers successfully does it empty
 * the local event list.
 */
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
  internal class CalendarManager : ZALRELIN.Device.ICalendarManager, ZALRELIN.Device.IMobileClearAll
	{
		ZALRELIN.Device.Android.AndroidDevice android;
		ZALRELIN.Device.Android.CalendarEventList events;
		ZALRELIN.Device.Android.CalendarList calendars;

		public CalendarManager(ZALRELIN.Device.Android.AndroidDevice android)
		{
      this.android = android;
			calendars = new ZALRELIN.Device.Android.CalendarList(this);
			events = new ZALRELIN.Device.Android.CalendarEventList(this);
		}

		/// <summary>
		/// The session is read from the device on each access, so the lists use whatever session
		/// the device holds at that moment rather than one captured at construction.
		/// </summary>
		public ZALRELIN.Device.Android.Protocols.Session Session { get { return android.Session; } }

		public ZALRELIN.Device.ICalendarEventList Events { get { return events; } }
    public ZALRELIN.Device.ICalendarList Calendars	{ get {	return calendars; } }
		internal void Reset()
		{
			calendars.Reset();
			events.Reset();
		}

		public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			return Session.SendIQPacket(new ZALRELIN.Device.Android.Protocols.IQPacket(ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.set, new ZALRELIN.Device.Android.Protocols.Packets.MediaIQQuery("event", ZALRELIN.Device.Android.Protocols.Packets.MediaAction.remove)), response, completed, userState);
		}

		/// <summary>
		/// Only a successful response empties the local event list; an error, timeout or
		/// cancellation leaves the list unchanged.
		/// </summary>
		void response(object sender, ZALRELIN.Device.Android.Protocols.IQResponseEventArgs e)
		{
			if (e.State == ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response)
				events.ListClear();
		}
	}
}
