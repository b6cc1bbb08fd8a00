/*
 * Wraps an app uninstall so it can run wherever an IQ query task is expected. Start launches an
 * UninstallAppTask and records it as the running task. On completion the sync result is mapped to
 * an IQ response state, and the target app item accepts its changes on success. The item-level
 * handler is called first, then the IQ handler. Cancel also rolls back the target's pending
 * changes.
 */
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
  public class AppRemoveQueryTask : IQQueryTask
  {
    SyncItemCompletedHandler completed;
    IQResponseEventHandler handler;
    SyncItemAction actionType;

    AndroidApps.AndroidAppItem _target;
    string _method;
    string _query;
    bool _overwrite;
    
    /// <summary>
    /// The base class receives no session and no handler; the IQ handler arrives later through
    /// Start.
    /// </summary>
    internal AppRemoveQueryTask(AndroidApps.AndroidAppItem target, string method, string query, bool overwrite, SyncItemCompletedHandler handler, object userState) : base(null, (IQResponseEventHandler)null, userState)
    {
      this._query = query;
      this._method = method;
      this._target = target;
      this._overwrite = overwrite;
      actionType = SyncItemAction.Delete;
      this.completed = handler;
    }

    #region IIQQueryTask pattern
    public override IAsyncTask Start(Session session, IQResponseEventHandler handler)
    {
      this.handler = handler;
      AndroidApps.UninstallAppTask task = new AndroidApps.UninstallAppTask(null, _method, _query, _overwrite, new SyncCompletedHandler(queryCompleted), userState);
      task.Start();
      this.asyncTask = task;
      return task;
    }

    public override void Cancel()
    {
      base.Cancel();
      _target.RejectChanges();
    }

    void queryCompleted(object sender, SyncCompletedEventArgs e)
    {
      IQResponseType state;
      switch (e.Result)
      {
        case SyncResult.Success:
          _target.AcceptChanges();
          state = IQResponseType.response;
          break;
        case SyncResult.Cancelled:
          state = IQResponseType.cancelled;
          break;
        case SyncResult.Timeout:
          state = IQResponseType.timeout;
          break;
        // Failed, and any result not listed here, is reported as an error.
        case SyncResult.Failed:
        default:
    			state = IQResponseType.error;
          break;
      }
      if (completed != null)
        completed(sender, new SyncItemCompletedEventArgs(userState, _target, e.Result, e.ErrorCode, e.ErrorText, actionType));

      if (handler != null)
        handler(sender, new IQResponseEventArgs(state, userState));
    }
  	#endregion
  }
}
