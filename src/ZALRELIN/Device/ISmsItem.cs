using System;

namespace ZALRELIN.Device
{
  /// <summary>
  /// A single message with number, body, type, time, send state, contact id, lock and read flags,
  /// plus attachments. Id, ThreadId and Attachments are read-only, while every other member is
  /// settable.
  /// </summary>
  public interface ISmsItem : IDataItem, IMobileItemSync
  {
    int Id { get; }

    string Number { get; set; }

    string Body { get; set; }

    SmsType SmsType { get; set; }

    DateTime Time { get; set; }

    SmsSendState SendState { get; set; }

    string ContactId { get; set; }

    int ThreadId { get; }

    bool Locked { get; set; }

    bool Read { get; set; }

    IAttachmentList Attachments { get; }
  }
}
