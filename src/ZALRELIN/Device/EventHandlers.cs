namespace ZALRELIN.Device
{
    /// <summary>
    /// 异步任务工作回调
    /// </summary>
    public delegate bool AsyncTaskWorkCallback(AsyncTask sender);

    /// <summary>
    /// 电量通知事件处理
    /// </summary>
    public delegate void BatteryNotifyEventHandler(object sender, BatteryNotifyEventArgs e);

    /// <summary>
    /// 来电通知事件处理
    /// </summary>
    public delegate void CallInEventHandler(object sender, CallInEventArgs e);

    /// <summary>
    /// 可取消的进度事件处理
    /// </summary>
    public delegate void CancelableProgressChangedEventHandler(object sender, CancelableProgressChangedEventArgs e);

    /// <summary>
    /// 连接步骤变动事件处理
    /// </summary>
    public delegate void ConnectionStepChangedEventHandler(object sender, ConnectionStepChangedEventArgs e);

    /// <summary>
    /// 记录改变前、改变后的事件处理
    /// </summary>
    public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);

    /// <summary>
    /// 记录提交后的事件处理
    /// </summary>
    public delegate void DataItemCommitedEventHandler(object sender, DataItemCommitedEventArgs e);
}
