/*
 * Tracks one category of phone data: whether a source and a destination device both support it,
 * how many items the source holds, and when both sides have loaded. LoadStat checks capability
 * bits and resets state when a device changes. Subclasses then call LoadSourceStat and
 * LoadDestStat, which either use an already loaded manager or start an asynchronous load whose
 * callback ends in OnStatLoad or OnDestStatLoad. State changes lead to OnFinishedLoad, which
 * raises itemLoaded once the source is Loaded and the destination is Loaded or absent.
 */
using System;
using System.ComponentModel;
using MonoMac.Foundation;
using ZALRELIN.Device;

namespace MobileTrans
{
	public class TransferStatisticsItem
	{
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				if (value == this.title)
				{
					return;
				}
				this.title = value;
				this.UpdateTitle();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public UpdateState SourceState
		{
			get
			{
				return this.sourceState;
			}
			set
			{
				if (value == this.sourceState)
				{
					return;
				}
				this.sourceState = value;
				this.UpdateStatState();
				this.UpdateTitle();
				this.OnStatusChanged(EventArgs.Empty);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UpdateState DestState
		{
			get
			{
				return this.destState;
			}
			set
			{
				if (value == this.destState)
				{
					return;
				}
				this.destState = value;
				this.UpdateStatState();
				this.UpdateTitle();
				this.OnStatusChanged(EventArgs.Empty);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int TotalCount
		{
			get
			{
				return this.totalCount;
			}
			set
			{
				this.totalCount = value;
				this.UpdateTitle();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool NotSupport
		{
			get
			{
				return this.notSupport;
			}
			// Turning support off marks both sides Loaded through the fields, bypassing the state
			// setters, except for a side still Loading. Turning it back on leaves the states
			// unchanged.
			set
			{
				if (value == this.notSupport)
				{
					return;
				}
				this.notSupport = value;
				if (value)
				{
					if (this.destState != UpdateState.Loading)
					{
						this.destState = UpdateState.Loaded;
					}
					if (this.sourceState != UpdateState.Loading)
					{
						this.sourceState = UpdateState.Loaded;
					}
				}
				this.UpdateStatState();
				this.OnStatusChanged(EventArgs.Empty);
			}
		}

		[Browsable(false)]
		public bool IsLoaded
		{
			get
			{
				// An unsupported item counts as loaded whatever its states are.
				return this.notSupport || (this.sourceState == UpdateState.Loaded && this.destState == UpdateState.Loaded);
			}
		}

		[Browsable(false)]
		public bool CanCopy
		{
			get
			{
				return this.Enabled;
			}
		}

		[Browsable(false)]
		public bool Checked
		{
			get
			{
				return this.Enabled;
			}
		}

		/// <summary>
		/// Only clears the stored reference. Results of a load started for an earlier device are
		/// dropped by the device check in LoadSourceStat's callback.
		/// </summary>
		public void CancelTask()
		{
			IAsyncTask temp = this.loadTask;
			if (temp != null)
			{
				this.loadTask = null;
			}
		}

		public virtual void LoadStat(IMobileDevice sourceDevice, IMobileDevice destDevice, bool forceReload)
		{
			// For an item left unsupported by the last device pair, forceReload or a new device
			// resets the flag to false, and it is then recomputed from capabilities alone.
			bool notSupport = this.NotSupport;
			if (forceReload)
			{
				notSupport = false;
			}
			if (destDevice != this.destDevice)
			{
				this.errorText = null;
				notSupport = false;
				this.destDevice = destDevice;
				this.DestState = UpdateState.None;
			}
			if (sourceDevice != this.device)
			{
				this.errorText = null;
				notSupport = false;
				this.device = sourceDevice;
				this.CancelTask();
				this.SourceState = UpdateState.None;
			}
			if (sourceDevice != null)
			{
				// The AND must equal the whole of itemCapacitab, so a single required bit missing
				// on either device makes the item unsupported.
				notSupport |= (((int)sourceDevice.Capacitabilities & (int)this.itemCapacitab) != (int)this.itemCapacitab);
			}
			if (destDevice != null)
			{
				notSupport |= (((int)destDevice.Capacitabilities & (int)this.itemCapacitab) != (int)this.itemCapacitab);
			}
			// Whenever the item ends unsupported, SourceState ends Loaded, and so does DestState
			// unless a destination load is running, so subclasses can treat the item as finished.
			if (notSupport != this.NotSupport)
			{
				this.NotSupport = notSupport;
				if (notSupport)
				{
					this.SourceState = UpdateState.Loaded;
				}
			}
			else if (notSupport)
			{
				if (this.DestState != UpdateState.Loading)
				{
					this.DestState = UpdateState.Loaded;
				}
				this.SourceState = UpdateState.Loaded;
			}
		}

		public bool Enabled
		{
			get;
			set;
		}

		public bool SaveChecked
		{
			get;
			set;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ErrorText
		{
			get
			{
				return this.errorText;
			}
			set
			{
				if (value == this.errorText)
				{
					return;
				}
				this.errorText = value;
				this.UpdateStatState();
			}
		}

		public event EventHandler itemLoaded;

		public event iTunesDBErrorHandler dbErrored;

		public TransferStatisticsItem()
		{
			this.Reset();
		}

		/// <summary>
		/// Called from the constructor. It clears the source device but not destDevice, loadTask or
		/// the media error fields.
		/// </summary>
		public void Reset()
		{
			this.device = null;
			this.NotSupport = false;
			this.TotalCount = 0;
			this.SourceState = UpdateState.None;
			this.DestState = UpdateState.None;
			this.Enabled = false;
			this.SaveChecked = true;
		}

		protected virtual void OnDestStatLoad(IMobileReadSync destManager)
		{
			this.DestState = UpdateState.Loaded;
			// A destination manager without Write support makes the item unsupported even though
			// the destination has loaded.
			if ((destManager.SyncSupports & MobileSyncSupports.Write) != MobileSyncSupports.Write)
			{
				this.NotSupport = true;
			}
			this.OnFinishedLoad();
		}

		protected virtual bool LoadSourceStat(IMobileReadSync sourceManager, bool forceReload)
		{
			// Relies on this.device being set, which LoadStat does before subclasses call here.
			if (sourceManager != null && (this.device.Capacitabilities & this.itemCapacitab) == this.itemCapacitab && (sourceManager.SyncSupports & MobileSyncSupports.Read) == MobileSyncSupports.Read)
			{
				// An already loaded manager is used at once unless forceReload is set. A second
				// call while the source is Loading starts nothing new but still returns true.
				if (!forceReload && sourceManager.SyncState == SyncState.Loaded)
				{
					OnStatLoad(sourceManager);
				}
				else if (this.SourceState != UpdateState.Loading)
				{
					this.SourceState = UpdateState.Loading;
					// Captures the device so that a load finishing after LoadStat has switched to
					// another source device is ignored.
					IMobileDevice loadDevice = this.device;
					this.loadTask = sourceManager.Load((s, ev) =>
					{
						if (loadDevice == this.device)
						{
							this.OnLoadStatInner(s, ev);
						}
					}, sourceManager);
				}
				return true;
			}
			this.NotSupport = true;
			return false;
		}

		protected virtual bool LoadDestStat(IMobileReadSync destManager, bool needLoad, bool forceReload)
		{
			if (this.destDevice != null && (this.destDevice.Capacitabilities & this.itemCapacitab) == this.itemCapacitab && destManager != null)
			{
				// When needLoad is false, the destination manager is used as it is, without
				// loading, unless forceReload is set.
				if (!forceReload && (this.DestState == UpdateState.Loaded || !needLoad))
				{
					this.OnDestStatLoad(destManager);
				}
				else if (this.DestState != UpdateState.Loading)
				{
					this.DestState = UpdateState.Loading;
					destManager.Load(OnDestStatLoadInner, destManager);
				}
				return true;
			}
			this.NotSupport = true;
			return false;
		}

		private void OnLoadStatInner(object sender, SyncCompletedEventArgs e)
		{
			// Handles the callback inside an NSAutoreleasePool, so Objective-C objects
			// autoreleased during the handling are released when it ends.
			using (new NSAutoreleasePool())
			{
				this.OnLoadStat(sender, e);
			}
		}

		private void OnLoadStat(object sender, SyncCompletedEventArgs e)
		{
			if (this.device != null)
			{
				// The manager comes back as the user state that was passed to Load.
				IMobileReadSync mobileReadSync = (IMobileReadSync)e.UserState;
				if (mobileReadSync != null)
				{
					this.OnStatLoad(mobileReadSync);
				}
			}
		}

		private void OnDestStatLoadInner(object sender, SyncCompletedEventArgs e)
		{
			using (new NSAutoreleasePool())
			{
				this.OnDestStatLoad(sender, e);
			}
		}

		protected virtual void OnDestStatLoad(object sender, SyncCompletedEventArgs e)
		{
			if (this.destDevice != null)
			{
				IMobileReadSync mobileReadSync = (IMobileReadSync)e.UserState;
				if (mobileReadSync != null)
				{
					this.OnDestStatLoad(mobileReadSync);
				}
			}
		}

		protected virtual void OnStatLoad(IMobileReadSync sourceManager)
		{
			this.SourceState = UpdateState.Loaded;
		}

		protected void OnFinishedLoad()
		{
			// Fires on every call made while this condition holds, so listeners can receive
			// itemLoaded more than once for the same load.
			if (this.destState == UpdateState.Loaded || this.destDevice == null)
			{
				if (this.sourceState == UpdateState.Loaded)
				{
					EventHandler temp = this.itemLoaded;
					if (temp != null)
					{
						temp(this, EventArgs.Empty);
					}
				}
			}
		}

		protected void OnStatusChanged(EventArgs e)
		{
			this.OnFinishedLoad();
		}

		private void UpdateStatState()
		{
		}

		private void UpdateTitle()
		{
		}

		private void StartITunesApp()
		{
		}

		protected bool CheckMediaDBDrror(IMobileDevice destDevice, bool showErrorForm)
		{
			// dbErrored is raised only for the first nonzero error, since Reset does not clear
			// iOSMediaDBErrorShowed. The return value still reports every error.
			bool flag = this.iOSMediaDBError != 0;
			if (flag && !this.iOSMediaDBErrorShowed)
			{
				this.iOSMediaDBErrorShowed = true;
				iTunesDBErrorHandler th = this.dbErrored;
				if (th != null)
				{
					th(this, new iTunesDBErrorEventArgs(destDevice, this.iOSMediaDBError, showErrorForm));
				}
			}
			return flag;
		}

		private void imgConvert_VisibleChanged(object sender, EventArgs e)
		{
		}

		private string title;

		private int totalCount;

		private UpdateState sourceState;

		private UpdateState destState;

		protected bool notSupport;

		protected IMobileDevice device;

		protected IAsyncTask loadTask;

		protected IMobileDevice destDevice;

		protected DeviceCapacitabilities itemCapacitab;

		protected string errorText;

		protected bool iOSMediaDBErrorShowed;

		protected int iOSMediaDBError;
	}
}
