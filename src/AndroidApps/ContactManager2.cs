/*
 * Coordinates a device's contact accounts, groups, contacts and property labels, loading and
 * clearing them as batches of IQ requests over the device session. Load queues account, group and
 * paged contact queries in one MultiIQQueryTask. Each request's handler fills its own list, and
 * LoadCompletedHandler sets the overall state from the batch result. EnsureLoaded blocks until
 * data is loaded, reusing a load already in progress. ClearAll fetches accounts again and asks the
 * device to remove all contacts and groups, emptying each local list as its removal succeeds.
 * ResetSync empties the lists and sets their states and its own back to None.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;

namespace AndroidApps
{
	internal class ContactManager2 : IContactManager
	{
		private AndroidDevice owner;
		private ContactList contacts;
		private ContactGroupList groups;
		private ContactAccountList accounts;
		private ContactPropertyLabelList labels;

		SyncState state;
		MultiIQQueryTask loadTask;

		public ContactManager2(AndroidDevice owner)
		{
			this.owner = owner;
			this.accounts = new ContactAccountList(owner);
			this.groups = new ContactGroupList(this);
			this.contacts = new ContactList(this, owner);
			this.labels = new ContactPropertyLabelList();
		}

		#region IContactManager members

		IContactAccountList IContactManager.Accounts
		{
			get { return this.accounts; }
		}

		IContactGroupList IContactManager.Groups
		{
			get { return this.groups; }
		}

		IContactList IContactManager.Contacts
		{
			get { return this.contacts; }
		}

		IContactPropertyLabelList IContactManager.Labels
		{
			get { return this.labels; }
		}

		public AndroidDevice Device
		{
			get { return this.owner; }
		}

		public Session Session
		{
			get { return this.owner.Session; }
		}


		public SyncState SyncState
		{
			get { return this.state; }
		}

		public int SyncVersion
		{
			// The version is the sum of the account, group and contact lists' versions; labels do
			// not count toward it.
			get { return this.accounts.SyncVersion + this.groups.SyncVersion + this.contacts.SyncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.None | MobileSyncSupports.ReadWrite; }
		}

		public ContactCapacitabilities Capacitabibities
		{
			get
			{
				return ContactCapacitabilities.Groups
					 | ContactCapacitabilities.MoultipleEmail
					 | ContactCapacitabilities.MoultipleAddress
					 | ContactCapacitabilities.MoultiplePhoto
					 | ContactCapacitabilities.MultiNickNames;
			}
		}

		public IAsyncTask Load(SyncCompletedHandler completed, Object userState)
		{
			// The default is a contact page size of 100 with no per-page callback.
			return this.Load(100, null, completed, userState);
		}

		public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, Object userState)
		{
			this.state = SyncState.Loading;

			MultiIQQueryTask task = new MultiIQQueryTask(this.owner.Session, LoadCompletedHandler, completed, userState);

			// Accounts, then groups, then contacts are queued; only the contact query takes
			// pageSize and the per-page callback.
			task.Add(new IQPacket(IQPacketType.get, new IQQuery("account")), this.accounts.HandleAccountResponse, userState, 3);

			task.Add(new IQPacket(IQPacketType.get, new IQQuery("contactgroup")), this.groups.HandleGroupResponse, userState, 9);

			task.Add(new IQPacket(IQPacketType.get, new ContactQuery(MediaAction.sync, pageSize)), this.contacts.HandleContactResponse, pageCompleted, userState, 100);

			// The task is kept so that EnsureLoaded can wait on this batch instead of starting a
			// second one.
			this.loadTask = task;
			task.Start();

			return task;
		}

		public Boolean EnsureLoaded()
		{
			if (this.state != SyncState.Loaded)
			{
				// A load under way (the statistics') is waited for, not started again: two loads
				// at once fill the same lists.
				IAsyncTask task = this.state == SyncState.Loading && this.loadTask != null ? this.loadTask : this.Load(null, null);
				// If the state is None or Error, a new load is started with no callbacks; the
				// result of WaitDone is returned, not the state.
				return task.WaitDone(-1);
			}

			return true;
		}

		internal void ResetSync()
		{
			this.state = SyncState.None;

			// The states are reset before the lists are emptied.
			this.contacts.SyncState = SyncState.None;
			this.accounts.SyncState = SyncState.None;
			this.groups.SyncState = SyncState.None;

			this.accounts.Clear();
			this.groups.ListClear();
			this.contacts.ListClear();
		}

		private void LoadCompletedHandler(Object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				this.state = SyncState.Loaded;
			}
			else
			{
				this.state = SyncState.Error;
			}
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, Object userState)
		{
			// The state is not set to Loading here; only the completion handler changes it, to
			// Loaded or Error.
			MultiIQQueryTask task = new MultiIQQueryTask(this.Session, ClearAllCompletedHandler, completed, userState);

			// The account query uses the same handler as Load, so accounts are fetched again
			// rather than removed.
			task.Add(new IQPacket(IQPacketType.get, new IQQuery("account")), this.accounts.HandleAccountResponse, userState);

			task.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("contact", MediaAction.remove)), ClearConatctResponseCompleted, userState);

			task.Add(new IQPacket(IQPacketType.set, new MediaIQQuery("contactgroup", MediaAction.remove)), ClearContactGroupResponseCompleted, userState);

			task.Start();

			return task;
		}

		private void ClearAllCompletedHandler(Object sender, SyncCompletedEventArgs e)
		{
			// A successful clear marks the manager Loaded, since the emptied local lists now match
			// the device.
			if (e.Result == SyncResult.Success)
			{
				this.state = SyncState.Loaded;
			}
			else
			{
				this.state = SyncState.Error;
			}
		}

		private void ClearConatctResponseCompleted(Object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				// The local contacts are emptied only after the device confirms the removal; on
				// failure they stay and the list's state becomes Error.
				this.contacts.ListClear();
				this.contacts.SyncState = SyncState.Loaded;
			}
			else
			{
				this.contacts.SyncState = SyncState.Error;

			}
		}

		private void ClearContactGroupResponseCompleted(Object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				// Groups follow the same rule as contacts: cleared only on a confirmed removal,
				// otherwise marked Error.
				this.groups.ListClear();

				this.groups.SyncState = SyncState.Loaded;
			}
			else
			{
				this.groups.SyncState = SyncState.Error;

			}
		}
		#endregion

		#region Lists

		public ContactAccountList AccountList
		{
			get { return this.accounts; }
		}

		public ContactGroupList GroupList
		{
			get { return this.groups; }
		}

		public ContactList ContactCollection
		{
			get { return this.contacts; }
		}

		public ContactPropertyLabelList LabelCollection
		{
			get { return this.labels; }
		}

		#endregion
	}
}
