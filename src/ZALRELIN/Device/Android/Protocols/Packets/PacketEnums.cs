namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// The enums of the daemon's packets. They travel by member name (the type attribute of iq and
    /// msg, and enum fields of the packet nodes), so the names are the wire's names.
    /// </summary>
    public enum IQPacketType
    {
        get,
        set
    }

    /// <summary>
    /// response and error come from the phone; timeout and cancelled are set locally.
    /// </summary>
    public enum IQResponseType
    {
        response,
        error,
        timeout,
        cancelled
    }

    public enum MsgPacketType
    {
        chat
    }

    public enum MsgResponseType
    {
        notify,
        error,
        timeout,
        cancelled
    }

    /// <summary>
    /// Change kind of a sub-item; None (a change) is not written.
    /// </summary>
    public enum DataUpdateState
    {
        None,
        Add,
        Remove
    }

    /// <summary>
    /// Same order as CalendarEventRepeatType, which it is cast to and from.
    /// </summary>
    public enum EventRepeatType
    {
        once,
        everyDay,
        everyWorkingDay,
        everyWeek,
        every2Week,
        everyMonthWeek,
        everyMonth,
        everyYear
    }

    /// <summary>
    /// Same order as CalendarEventStatus, which it is cast to and from.
    /// </summary>
    public enum EventStatus
    {
        Tentative,
        Confirmed,
        Cancelled
    }

    /// <summary>
    /// Where the phone keeps its storage path: the built-in card or the SD card.
    /// </summary>
    public enum StorageType
    {
        BuiltinCard,
        SDCard
    }

    /// <summary>
    /// Which direction of an old-protocol file transfer a terminate stops.
    /// </summary>
    public enum TransferWay
    {
        read,
        write
    }

    public enum RootRequestConfirmType
    {
        daemonapp
    }

    /// <summary>
    /// Same names and values as SmsSendState, which it is cast to and from.
    /// </summary>
    public enum PacketSmsSendState
    {
        None = 0,
        InBox = 1,
        Sent = 2,
        Draft = 3,
        Pending = 4,
        Fail = 5,
        Sending = 6
    }

    /// <summary>
    /// Same names and order as CallType, which it is cast to and from.
    /// </summary>
    public enum CallLogType
    {
        Unknown,
        OutAccept,
        OutMissed,
        InAccept,
        InMissed
    }

    /// <summary>
    /// Same names and values (degrees) as PhotoOrientation, which it is cast to and from.
    /// </summary>
    public enum ImageOrientation
    {
        Up = 0,
        Left = 90,
        Right = 270,
        Down = 180
    }

    // Read from the phone but never looked at by name: no member is named here.
    public enum SmsAction
    {
    }

    public enum CallInAction
    {
    }

    public enum AlarmRepeatType
    {
    }

    public enum RingTonetype
    {
    }

    public enum DateTimeSettingFormat
    {
    }
}
