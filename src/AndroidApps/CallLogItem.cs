/*
 * Wraps one call-log entry as a tracked data item whose values live in a nested record, and turns
 * its pending change into a request to the device. The record is filled in one of two ways: from a
 * node the device sent, or from values the caller gives, in which case it gets a random id.
 * CreateSyncTask picks add, remove or update from the item's state and builds a set IQ packet from
 * the record. Save also starts that task on the owner's session. When an add succeeds, the
 * returned nodes that have a nonzero id are loaded back into the record.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
	internal class CallLogItem : DataItem<CallLogItem.CallLogRecord>, ICallItem
	{
		private static readonly Random idGenerator = new Random();

		private AndroidCallManager owner;

		public CallLogItem(AndroidCallManager owner)
		{
			this.owner = owner;
		}

		public CallLogItem(AndroidCallManager owner, CallLogNode calllog)
		{
			this.owner = owner;
			this.Record.Load(calllog);
		}

		public CallLogItem(AndroidCallManager owner, String number, DateTime time, TimeSpan duration, CallType calltype)
		{
			this.owner = owner;

			this.Record.Number2 = number;
			this.Record.Time2 = time;
			this.Record.Duration2 = duration;
			this.Record.CallKind = calltype;
			// idGenerator is one static Random shared by all items, and Random is not thread-safe,
			// so Next is called only under its lock.
			lock (idGenerator)
			{
				// This id is only local; after a successful add, SaveCompletedHandler can
				// overwrite it with the id in the device's reply.
				this.Record.RecordId = idGenerator.Next();
			}
		}

		public Int32 Id
		{
			get { return this.Record.RecordId; }
		}

		public String Number
		{
			get { return this.Record.Number2; }
		}

		public DateTime Time
		{
			get { return this.Record.Time2; }
		}

		public TimeSpan Duration
		{
			get { return this.Record.Duration2; }
		}

		public CallType CallType
		{
			get { return this.Record.CallKind; }
		}

		public Int32 ContactId
		{
			get { return this.Record.ContactId2; }
		}

		public String ContactName
		{
			get { return this.Record.ContactName2; }
		}

		public IAsyncTask Save(SyncItemCompletedHandler callback, Object userState)
		{
			IQQueryTask task = this.CreateSyncTask(callback, userState);

			// CreateSyncTask returns null for an unchanged item and for a deleted item whose id is
			// 0, so nothing is started and null is returned.
			if (task != null)
			{
				task.Start(this.owner.Session);
			}

			return task;
		}

		public IQQueryTask CreateSyncTask(SyncItemCompletedHandler callback, Object userState)
		{
			switch (this.ItemState)
			{
				case DataItemState.Added:
					return this.CreateSyncTask(MediaAction.add, this.SaveCompletedHandler, callback, userState);

				case DataItemState.Deleted:
					// A deleted item with id 0 sends no request: its deletion is accepted locally,
					// and the callback gets Success at once.
					if (this.Id == 0)
					{
						this.AcceptChanges();

						if (callback != null)
						{
							callback(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty,
								SyncItemAction.Delete));
						}
					}
					else
					{
						// Removals and updates pass no response handler, so the record is not
						// refreshed from their replies.
						return this.CreateSyncTask(MediaAction.remove, null, callback, userState);
					}
					break;

				case DataItemState.Modified:
					return this.CreateSyncTask(MediaAction.update, null, callback, userState);
			}

			return null;
		}

		private IQQueryTask CreateSyncTask(MediaAction action, IQResponseEventHandler responseCompleted, SyncItemCompletedHandler callback, Object useState)
		{
			// The item state is passed on so that ToNode can leave out the values a removal does
			// not need.
			IQPacket packet = new IQPacket(IQPacketType.set, new CalllogQuery(action, this.Record.ToNode(this.ItemState)));
			return new DataItemIQQueryTask(this, packet, responseCompleted, callback, useState);
		}

		private void SaveCompletedHandler(Object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				CallLogResponse response = e.GetResponse<CallLogResponse>();
				if (response.items != null)
				{
					foreach (CallLogNode call in response.items)
					{
						// Nodes with id 0 are skipped; every other node is loaded into this same
						// record, so if several qualify, the last one wins.
						if (call.id != 0)
						{
							this.Record.Load(call);
						}
					}
				}
			}
		}


		internal class CallLogRecord : DataRecord
		{
			public Int32 RecordId;
			public String Number2;
			public String ContactName2;
			public DateTime Time2;
			public TimeSpan Duration2;
			public CallType CallKind;
			public Int32 ContactId2;

			public CallLogRecord()
			{

			}

			public void Load(CallLogNode call)
			{
				this.RecordId = call.id;
				this.Number2 = call.number;
				this.ContactName2 = call.name;
				// FromUnixSeconds reads Unix seconds or milliseconds (values above 1e10), so the
				// milliseconds that ToNode sends read back the same.
				this.Time2 = ConvertHelper.FromUnixSeconds(call.time);
				// Duration travels as milliseconds both ways; for example, 90000 reads as 1 minute
				// 30 seconds.
				this.Duration2 = TimeSpan.FromMilliseconds((double)call.duration);
				this.CallKind = (CallType)call.type;
				this.ContactId2 = call.contactid;
			}

			public CallLogNode ToNode(DataItemState state)
			{
				CallLogNode call = new CallLogNode();

				call.id = this.RecordId;
				// Every node carries the id; only Added and Modified copy the values, so a Deleted
				// node holds the id alone.
				switch (state)
				{
					case DataItemState.Added:
					case DataItemState.Modified:
						call.number = this.Number2;
						call.time = ConvertHelper.ToUnixMilliseconds(this.Time2);
						// The cast drops fractions of a millisecond, so 1.5007 s goes out as 1500.
						call.duration = (Int64)this.Duration2.TotalMilliseconds;
						call.name = this.ContactName2;
						call.type = (CallLogType)this.CallKind;
						call.contactid = this.ContactId2;
						break;
				}

				return call;
			}
		}
	}
}
