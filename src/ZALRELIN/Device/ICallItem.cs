/*
 * Declares a read-only call log entry: number, time, duration, call type, and the Id and name of
 * the linked contact.
 */
using System;

namespace ZALRELIN.Device
{
    public interface ICallItem : IDataItem, IMobileItemSync
    {
        int Id { get; }
        string Number { get; }
        DateTime Time { get; }
        TimeSpan Duration { get; }
        CallType CallType { get; }
        int ContactId { get; }
        string ContactName { get; }
    }
}
