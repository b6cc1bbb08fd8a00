/*
 * Declares what is known about a connected device: identity and hardware, OS and firmware, screen
 * and locale, and battery and root status. It builds on its device node and a string-keyed
 * property dictionary. LoadBaseInfo fills it from a DeviceBaseInfo, and the Loaded, Changed and
 * BatteryNotification events report updates.
 */
using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IDeviceInfo : IDeviceNodeInfo, IMobileReadSync, IDeviceInfoDictionary
    {
        DeviceNodeStatus ExpectInterfaceStatus { get; }
    
        string DisplayName { get; }
        string CustomName { get;  set; }

        string Alias { get; }
        string Manufacturer { get; }
        string Brand { get; }
        string Model { get; }
        string Carrier { get; }
        string PhoneNumber { get; }
        string SerialNumber { get; }

        string WiFiAddress { get; }
        string IMEI { get; }
        string IMSI { get; }

        // Software
        A.DevicePlatform OSPlatform { get; }
        string OSVersion { get; }
        Version OSVersionCode { get; }
        string FirmwareVersion { get; }
        string SmallIcon { get; }
        string LargeIcon { get; }

        // Local
        Size ScreenSize { get; }
        string Language { get; }
        string Country { get; }

        string Bootloader { get; }
        string Baseband { get; }
        string BatteryLevel { get; }
        A.BatteryState BatteryStatus { get; }
        
        bool HasRoot { get; }
        bool IsUnknown { get; }
        DeviceDriverInstallState DriverInstallState { get; set; }
        event SyncCompletedHandler Loaded;
        event EventHandler Changed;
        event BatteryNotifyEventHandler BatteryNotification;
        void LoadBaseInfo(DeviceBaseInfo baseInfo);
        /// <summary>
        /// Returns a class Guid plus class, subclass and protocol ids through out parameters, in
        /// the same order as the widest IDeviceNodeInfo.IsCompatible overload takes them, along
        /// with a bool result.
        /// </summary>
        bool GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId);
        IDeviceNodeInfo FindExpectInterface();
    }
}
