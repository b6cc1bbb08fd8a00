/*
 * Declares the device's date format, current time and network-time switch, with read sync
 * inherited.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IDatetimeSetting : IMobileReadSync
    {
        string Format { get; set; }
        DateTime Time { get; set; }
        bool UseNetworkTime { get; set; }
    }
}
