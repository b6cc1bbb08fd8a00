using System;

namespace ZALRELIN.Device
{
  /// <summary>
  /// A conversation thread with message and unread counts, read status, snippet, time, participant
  /// numbers and names, and its message list. It has its own Load and SendSms; as in ISmsManager,
  /// SendSms returns the message and passes the asynchronous task out.
  /// </summary>
  public interface ISmsThread : IDataItem, IMobileItemSync
  {
    int Id { get; }

    int MessageCount { get; }

    int UnReadCount { get; }

    bool AllRead { get; }

    string Snippet { get; }

    DateTime Time { get; }

    string[] Numbers { get; }

    string DisplayName { get; }

    SmsContactName[] Names { get; }

    ISmsItemList Items { get; }

    IAsyncTask Load(SyncCompletedHandler completed, object userState);

    ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);
  }
}
