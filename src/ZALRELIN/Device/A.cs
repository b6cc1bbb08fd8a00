/*
 * Runs a unit of work either inline or on a thread-pool thread, reports its progress, and signals
 * completion once through an AsyncCallback, a completion handler and a lazily created
 * ManualResetEvent. AsyncTask keeps its completion flags and wait handle behind one lock, so a
 * waiter that arrives before or after completion is still released. DummyAsyncTask gives the same
 * interface for work that is already finished, firing its handler from the constructor. The
 * remaining types carry event data for sync results, progress, calls and battery changes. They
 * also hold device description data that derives a display name, and mark XML key members.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace ZALRELIN.Device
{
	#region AsyncTask

	/// <summary>
	/// Typical use is to construct with one callback shape, call Start once, then either wait with
	/// WaitDone or AsyncWaitHandle or react in the callback or completion handler. isCompleted
	/// becomes true once, in SetCompleted, so the callback and completion handler run at most once
	/// per task.
	/// </summary>
	public class AsyncTask : IAsyncTask, IDisposable
	{
		#region Private Member	

		private object userState = null;

		private AsyncCallback callback = null;
		private SyncCompletedHandler complete = null;
		private AsyncTaskWorkCallback work = null;

		/// <summary>
		/// Stays null until AsyncWaitHandle is read, so tasks nobody waits on never allocate an
		/// event.
		/// </summary>
		private ManualResetEvent waitHandle;

		bool isSynchronous = false;
		bool isCanceled = false;
		bool isSucceeded = false;
		bool isCompleted = false;

		private int progressPercentage = 0;
		private int errorCode = 0;
		private string errorText = null;

		/// <summary>
		/// Guards wait-handle creation and completion together. A handle created while SetCompleted
		/// runs either sees isCompleted already true or is Set by it, so no signal is missed.
		/// </summary>
		private object thisLock = new object();

		#endregion

		#region Constructor

		public AsyncTask(bool synchronous, object userState)
		{
			this.isSynchronous = synchronous;
			this.userState = userState;
		}

		public AsyncTask(bool synchronous, object userState, AsyncCallback callback)
		{
			this.isSynchronous = synchronous;
			this.userState = userState;
			this.callback = callback;
		}

		public AsyncTask(bool synchronous, SyncCompletedHandler complete, object userState)
		{
			this.isSynchronous = synchronous;
			this.complete = complete;
			this.userState = userState;
		}

		/// <summary>
		/// The work delegate is what the parameterless Work invokes. Without it, and without an
		/// override, Work returns false and the task completes as failed.
		/// </summary>
		public AsyncTask(bool synchronous, AsyncTaskWorkCallback callback, SyncCompletedHandler complete, object userState)
		{
			this.isSynchronous = synchronous;
			this.complete = complete;
			this.userState = userState;
			this.work = callback;
		}

		#endregion

		#region IAsyncTask Members

		/// <summary>
		/// The second null test inside the lock stops two threads from creating two events. A
		/// handle created after completion is set at once so a late waiter does not block.
		/// </summary>
		public WaitHandle AsyncWaitHandle
		{
			get
			{
				if (this.waitHandle == null)
				{
					lock (thisLock)
					{
						if (this.waitHandle == null)
						{
							this.waitHandle = new ManualResetEvent(false);

							if (isCompleted)
							{
								this.waitHandle.Set();
							}
						}
					}
				}

				return this.waitHandle;
			}
		}

		/// <summary>
		/// True only for a task marked synchronous that has finished; a synchronous task not yet
		/// started reports false.
		/// </summary>
		public bool CompletedSynchronously
		{
			get { return isCompleted && isSynchronous; }
		}

		public bool Synchronous { get { return this.isSynchronous; } }
		public bool IsCompleted { get { return isCompleted; } }
		public bool IsSucceed { get { return isSucceeded; } }
		public bool IsCancelled { get { return isCanceled; } }
		public Object AsyncState { get { return userState; } }
		public Object UserState { get { return userState; } }

		/// <summary>
		/// The base result is the success flag boxed as an object; subclasses can override it to
		/// return a payload instead.
		/// </summary>
		public virtual object Result
		{
			get { return isSucceeded; }
		}

		/// <summary>
		/// Never returns null; unset text reads as an empty string.
		/// </summary>
		public string ErrorText
		{
			get { return this.errorText == null ? String.Empty : this.errorText; }
			protected set { this.errorText = value; }
		}

		public int ErrorCode
		{
			get { return this.errorCode; }
			protected set { this.errorCode = value; }
		}

		public event ProgressChangedEventHandler ProgressChanged;
		public event EventHandler Canceling;

		#endregion

		/// <summary>
		/// A synchronous task runs Work on the caller's thread, so Start returns only after the
		/// completion handlers have fired. Otherwise Work is queued to the thread pool and Start
		/// returns at once. The state argument is not read by Work, which uses the field.
		/// </summary>
		public void Start()
		{
			if (this.isSynchronous)
				Work(this.userState);
			else
				ThreadPool.QueueUserWorkItem(new WaitCallback(Work), this.userState);
		}

		/// <summary>
		/// Default work only delegates to the work callback; subclasses override this to do their
		/// own work.
		/// </summary>
		protected virtual bool Work()
		{
			if (this.work != null)
				return this.work(this);
			else
				return false;
		}

		/// <summary>
		/// The order is: report 0 percent, run Work, log any exception to Trace and count it as
		/// failure, then complete. On success, progress is raised to 100 unless it already reached
		/// 100 or the task was cancelled. For example, work returning true after reporting 40
		/// produces a ProgressChanged of 100, then the completion handlers run.
		/// </summary>
		protected virtual void Work(object userState)
		{
			SetProgress(0);

			bool bSucceed = false;
			try
			{
				bSucceed = Work();
			}
			catch (Exception e)
			{
				Trace.WriteLine("Async Execute Error: " + e.Message);
				Trace.Write(e.StackTrace);
				bSucceed = false;
			}
			finally
			{
				if (bSucceed)
				{
					if (this.progressPercentage < 100)
					{
						if (!IsCancelled)
							SetProgress(100);
					}
				}

				Complete(bSucceed);
			}
		}

		#region Finalize/Dispose/Close Methods

		/// <summary>
		/// Passes false so the managed cleanup in Dispose(bool) is skipped during finalization.
		/// </summary>
		~AsyncTask()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Cancels first so an unfinished task completes and its waiters are released before the
		/// event is closed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Release managed resources. 
				Cancel();
				if (this.waitHandle != null)
				{
					this.waitHandle.Close();
					this.waitHandle = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Only the first cancel of an unfinished task acts. It raises Canceling on the calling
		/// thread, then completes with false, so the completion handler sees SyncResult.Cancelled.
		/// Running Work is not interrupted; it stops early only if it checks IsCancelled.
		/// </summary>
		public virtual void Cancel()
		{
			if (!isCompleted)
			{
				if (!this.isCanceled)
				{
					this.isCanceled = true;
					OnCanceling(EventArgs.Empty);

					lock (thisLock)
					{
						Complete(false);
					}
				}
			}
		}

		/// <summary>
		/// Records the outcome before SetCompleted so handlers read the matching IsSucceed.
		/// </summary>
		protected virtual void Complete(bool bSucceed)
		{
			this.isSucceeded = bSucceed;
			SetCompleted();
		}

		/// <summary>
		/// Copying to a local means a handler removed on another thread between the null test and
		/// the call cannot cause a null invocation.
		/// </summary>
		protected void OnCanceling(EventArgs e)
		{
			EventHandler copy = Canceling;
			if (copy != null)
				copy(this, e);
		}

		protected void SetProgress(int progressPercentage)
		{
			this.SetProgress(new ProgressChangedEventArgs(progressPercentage, this.userState));
		}

		/// <summary>
		/// Stores the percentage before raising the event, so handlers and the final check in Work
		/// see the new value.
		/// </summary>
		protected virtual void SetProgress(ProgressChangedEventArgs e)
		{
			this.progressPercentage = e.ProgressPercentage;

			ProgressChangedEventHandler copy = ProgressChanged;
			if (copy != null)
				copy(this, e);
		}

		/// <summary>
		/// A timeout of -1 waits without limit.
		/// </summary>
		public bool WaitDone()
		{
			return WaitDone(-1);
		}

		/// <summary>
		/// Returns IsSucceed even when the timeout elapses first, so false can mean failed,
		/// cancelled or still running. A completed task skips the handle, so no event gets
		/// allocated.
		/// </summary>
		public virtual bool WaitDone(int millisecondsTimeout)
		{
			if (!isCompleted)
			{
				WaitHandle wait = AsyncWaitHandle;
				wait.WaitOne(millisecondsTimeout, false);
			}

			return IsSucceed;
		}

		/// <summary>
		/// Handlers run inside the lock, on whichever thread completes the task. The result maps in
		/// order: succeeded gives Success, else cancelled gives Cancelled, else Failed. For
		/// example, Cancel sets isCanceled and then calls Complete(false), which yields Cancelled.
		/// </summary>
		protected virtual void SetCompleted()
		{
			lock (thisLock)
			{
				if (!isCompleted)
				{
					isCompleted = true;

					if (this.callback != null)
						this.callback(this);

					if (this.complete != null)
					{
						SyncResult result = IsSucceed ? SyncResult.Success : IsCancelled ? SyncResult.Cancelled : SyncResult.Failed;
						this.complete(this, new SyncCompletedEventArgs(this.userState, null, result, this.errorCode, this.errorText, null));
					}
				}

				// Runs on every call, not only the first, so an existing handle is set whichever
				// path finishes.
				if (this.waitHandle != null)
					this.waitHandle.Set();
			}
		}		
	}

	/// <summary>
	/// Forwards wait and completion state to the wrapped result but reports its own user state as
	/// AsyncState.
	/// </summary>
	public class AsyncResult : IAsyncResult	
	{
		private object userState;
		private IAsyncResult wrapped;

		public AsyncResult(IAsyncResult result, object userState)
		{
			this.wrapped = result;
			this.userState = userState;
		}

		public WaitHandle AsyncWaitHandle		{ get { return wrapped.AsyncWaitHandle; } }
		public bool CompletedSynchronously		{ get { return wrapped.CompletedSynchronously; } }
		public bool IsCompleted					{ get { return wrapped.IsCompleted; } }
		public Object AsyncState				{ get { return userState; } }
	}

	/// <summary>
	/// Each constructor invokes the supplied handler before it returns, with the result mapped only
	/// to Success or Failed. WaitDone returns the fixed result without blocking.
	/// </summary>
	public class DummyAsyncTask : IAsyncTask
	{
		private bool result;

		private object userState;
		
		/// <summary>
		/// The handler receives a null sender and null user state and sync object, so it cannot
		/// rely on either.
		/// </summary>
		public DummyAsyncTask(bool result, SyncItemCompletedHandler completed, object userState)
		{
			this.result = result;
			this.userState = userState;
			if (completed != null)
				completed(null, new SyncItemCompletedEventArgs(null, null, result ? SyncResult.Success : SyncResult.Failed, 0, String.Empty, SyncItemAction.None));
		}

		public DummyAsyncTask(bool result, SyncCompletedHandler completed, object userState)
			: this(result, String.Empty, completed, userState)
		{
		}

		/// <summary>
		/// As above, the sender and the event's user state are null; only the result and error text
		/// are meaningful.
		/// </summary>
		public DummyAsyncTask(bool result, string errorText, SyncCompletedHandler completed, object userState)
		{
			this.result = result;
			this.userState = userState;
			if (completed != null)
				completed(null, new SyncCompletedEventArgs(null, null, result ? SyncResult.Success : SyncResult.Failed, 0, errorText, null));
		}

		/// <summary>
		/// Unlike the handler forms, the callback receives this instance, after its fields are set.
		/// </summary>
		public DummyAsyncTask(bool result, AsyncCallback callback, object state)
		{
			this.result = result;
			this.userState = state;
			if (callback != null)
				callback(this);
		}

		#region IAsyncTask Members

		public Object AsyncState { get { return userState; } }
		/// <summary>
		/// No handle exists, so callers should rely on IsCompleted or WaitDone rather than waiting
		/// on this.
		/// </summary>
		public WaitHandle AsyncWaitHandle { get { return null; } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
		public event ProgressChangedEventHandler ProgressChanged;
		public void Cancel() { }
		public bool WaitDone() { return result; }
		public bool WaitDone(int msec) { return result; }

		#endregion
	}
	#endregion

	#region CallInEventArgs
	public class CallInEventArgs : EventArgs
	{
		private string number;
		private string name;

		public CallInEventArgs(string number, string name)
		{
			this.number = number;
			this.name = name;
		}

		public string Number { get { return this.number; } }
		public string Name { get { return this.name; } }
	}
	#endregion

	#region BatteryNotifyEventArgs
	public class BatteryNotifyEventArgs : EventArgs
	{
		private BatteryNotifyType notifyType;
		private A.BatteryState batteryStatus;
		private int batteryLevel;

		public BatteryNotifyEventArgs(BatteryNotifyType notifyType, A.BatteryState batteryStatus, int batteryLevel)
		{
			this.notifyType = notifyType;
			this.batteryStatus = batteryStatus;
			this.batteryLevel = batteryLevel;
		}

		public BatteryNotifyType NotifyType		{ get { return this.notifyType; } }
		public A.BatteryState BatteryStatus		{ get { return this.batteryStatus; } }
		public int BatteryLevel					{ get { return this.batteryLevel; } }
	}
	#endregion

	#region DeviceBaseInfo

	public class DeviceBaseInfo
	{
		private IDeviceNodeInfo    		usbInfo;
		private string					displayName;
		private string					alias;
		private string					brand;
		private string					manufacturer;
		private string					model;
		private A.DevicePlatform         		osplatform;
		private string					smallIcon;
		private string					largeIcon;				
		private bool					isUnknown			= false;

		/// <summary>
		/// A null or empty brand falls back to the manufacturer, so Brand is empty only when both
		/// are.
		/// </summary>
		public DeviceBaseInfo(IDeviceNodeInfo usbInfo, string alias, string manufacturer, string brand, string model, A.DevicePlatform osplatform, string smallIcon, string largeIcon, bool isUnknown)
		{
			this.usbInfo						= usbInfo;
			this.Alias							= alias;
			this.Manufacturer					= manufacturer;
			if (string.IsNullOrEmpty(brand))
				brand							= manufacturer;
			this.Brand							= brand;
			this.Model							= model;
			this.OSPlatform						= osplatform;
			this.SmallIcon						= smallIcon;
			this.LargeIcon						= largeIcon;
			this.IsUnknown						= isUnknown;
		}

		public DeviceBaseInfo(IDeviceNodeInfo usbInfo, string alias, string manufacturer, string model, A.DevicePlatform osplatform, string smallIcon, string largeIcon, bool isUnknown)
			: this(usbInfo, alias, manufacturer, String.Empty, model, osplatform, smallIcon, largeIcon, isUnknown)
		{
		}

		public IDeviceNodeInfo USBInfo
		{
			get { return this.usbInfo; }
		}

		/// <summary>
		/// Id and PSN read through the node info and give an empty string when there is none.
		/// </summary>
		public string Id
		{
			get { return this.usbInfo == null ? string.Empty : this.usbInfo.Id; }
		}

		public string PSN
		{
			get { return this.usbInfo == null ? string.Empty : this.usbInfo.PSN; }
		}

		/// <summary>
		/// A display name set explicitly wins as is, with no alias appended. Otherwise the name is
		/// brand or manufacturer plus model, then the alias in parentheses: brand "X", model "Y",
		/// alias "Z" gives "X Y(Z)". Setting it to null or empty restores the computed name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string name = this.displayName;
				if (!string.IsNullOrEmpty(name))
					return name;

				if (!string.IsNullOrEmpty(this.Brand))
					name = this.Brand + " " + this.Model;
				else if (!string.IsNullOrEmpty(this.Manufacturer))
					name = this.Manufacturer + " " + this.Model;
				else
					name = this.Model;


				if (!string.IsNullOrEmpty(Alias))
					name += "(" + Alias + ")";

				return name;

			}
			set 
			{
				displayName = value; 
			}			
		}	

		public string Alias
		{
			get { return this.alias; }
			set { this.alias = value; }
		}

		public string Brand
		{
			get { return this.brand; }
			set { this.brand = value; }
		}	

		public string Manufacturer
		{
			get { return this.manufacturer; }
			set { this.manufacturer = value; }
		}	

		public string Model
		{
			get { return this.model; }
			set { this.model = value; }
		}

		public A.DevicePlatform OSPlatform
		{
			get { return this.osplatform; }
			private set { this.osplatform = value; }
		}

		public string SmallIcon
		{
			get { return this.smallIcon; }
			private set { this.smallIcon = value; }
		}

		public string LargeIcon
		{
			get { return this.largeIcon; }
			private set { this.largeIcon = value; }
		}

		public bool IsUnknown
		{
			get { return this.isUnknown; }
			private set { this.isUnknown = value; }
		}

		/// <summary>
		/// Lists and bindings that call ToString show the display name.
		/// </summary>
		public override string ToString()
		{
			return this.DisplayName;
		}
	}
	#endregion

	#region ConnectionStepChangedEventArgs

	public class ConnectionStepChangedEventArgs : EventArgs
	{
		private ConnectionStep step;
		
		public ConnectionStepChangedEventArgs(ConnectionStep step)
		{
			this.step = step;
		}

		public ConnectionStep Step	{ get { return this.step; } }
	}
	#endregion

	#region SyncItemCompletedEventArgs

	/// <summary>
	/// Adds the item action; the exception passed to the base is always null.
	/// </summary>
	public class SyncItemCompletedEventArgs : SyncCompletedEventArgs
	{
		private SyncItemAction actionType;

		public SyncItemCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, SyncItemAction action)
			: base(userState, syncObject, result, errorCode, errorText, null)
		{
			this.actionType = action;
		}

		public SyncItemAction Action { get { return this.actionType; } }
	}
	#endregion

	#region SyncCompletedEventArgs

	public class SyncCompletedEventArgs : EventArgs
	{
		private object userState;
		private object syncObject;
		private SyncResult result;
		private int errorCode;
		private string errorText;
		private Exception error;
		private int percent;

		/// <summary>
		/// The shorter constructors default the percentage to 100; this one also leaves the sync
		/// object and exception null.
		/// </summary>
		public SyncCompletedEventArgs(object userState, SyncResult result, int errorCode, string errorText)
			: this(userState, null, result, errorCode, errorText, null, 100)
		{
		}

		public SyncCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, Exception error)
			: this(userState, syncObject, result, errorCode, errorText, error, 100)
		{
		}

		public SyncCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, Exception error, int percent)
		{
			this.userState = userState;
			this.syncObject = syncObject;
			this.errorText = errorText;
			this.result = result;
			this.errorCode = errorCode;
			this.error = error;
			this.percent = percent;
		}

		public bool Cancelled	{ get { return this.result == SyncResult.Cancelled; } }
		public object UserState	{ get { return this.userState; } }
		public SyncResult Result				{ get { return this.result; } }
		public object SyncObject				{ get { return this.syncObject; }
														  set { this.syncObject = value; }
		}
		public int ErrorCode				{ get { return this.errorCode; } }
		/// <summary>
		/// Falls back to the exception message only when the text is null or empty, and returns the
		/// stored text (possibly null) when there is no exception.
		/// </summary>
		public string ErrorText		
		{
			get
			{
				if (String.IsNullOrEmpty(this.errorText))
				{
					if (this.error != null)
						return this.error.Message;
				}

				return this.errorText; 
			}
		}
		public int ProgressPercentage		{ get { return this.percent; } }
	}
	#endregion

	#region CancelableProgressChangedEventArgs

	/// <summary>
	/// Cancel and Pause are writable by handlers, so the code raising the event can read them after
	/// handlers return.
	/// </summary>
	public class CancelableProgressChangedEventArgs : ProgressChangedEventArgs
	{
		bool cancel  = false;
		bool pause   = false;

		public CancelableProgressChangedEventArgs(int progressPercentage, object userState)
			: base(progressPercentage, userState)
		{
		}

		public bool Cancel 
		{ 
			get { return this.cancel; }
			set { this.cancel = value; }
		}

		public bool Pause
		{
			get { return this.pause; }
			set { this.pause = value; }
		}
	}
	#endregion

	#region DetailProgressChangedEventArgs
	public class DetailProgressChangedEventArgs : CancelableProgressChangedEventArgs
	{
		private int current;
		private int total;

		public DetailProgressChangedEventArgs(int progressPercentage, object userState, int current, int total)
			: base(progressPercentage, userState)
		{
			this.current = current;
			this.total = total;
		}

		/// <summary>
		/// The percentage uses integer division and is 0 when total is 0: current 3, total 8 gives
		/// 300 / 8 = 37.
		/// </summary>
		public DetailProgressChangedEventArgs(int current, int total, object userState)
			: this(total == 0 ? 0 : 100 * current / total, userState, current, total)
		{
		}

		public int Current { get { return this.current; } }
		public int Total { get { return this.total; } }
	}
	#endregion

	#region XmlKeyAttribute

	/// <summary>
	/// The parameterless form marks the member as a key; the bool form can mark it explicitly as
	/// not a key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class XmlKeyAttribute : Attribute
	{
		private bool isKey;

		public XmlKeyAttribute()
		{
			isKey = true;
		}

		public XmlKeyAttribute(bool key)
		{
			isKey = key;
		}

		public bool Key
		{
			get { return isKey; }
			set { isKey = value; }
		}
	}
	#endregion
}
