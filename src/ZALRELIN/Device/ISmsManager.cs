namespace ZALRELIN.Device
{
  /// <summary>
  /// Entry point for messaging: threads, all messages, capabilities, a count and a notification
  /// event. SendSms returns the message item and hands its asynchronous task back through an out
  /// parameter.
  /// </summary>
  public interface ISmsManager : IMobileClearAll
  {
    ISmsThreadList Threads { get; }

    ISmsItemList AllSms { get; }

    SmsCapacitabilities Capacitabilities { get; }

    int SMSCount { get; }

    event SmsNotificationEventHandler SmsNotification;

    ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);
  }
}
