/*
 * Declares a node in the device tree. It holds identifiers, driver and class data, mounted drives,
 * status and children, and offers refresh, state change, eject and compatibility tests.
 * IDeviceNodeInfoList holds the children and finds them by Id, by class, subclass and protocol, or
 * by class Guid.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IDeviceNodeInfo
    {
        string Id { get; }
        string HardwareId { get; }
        string WpdName { get; }

        string FriendlyName { get; }
        string Description { get; }
        string BusDescription { get; }
        string DevicePath { get; }
        string DriverKey { get; }

        Guid ClassGuid { get; }

        int VID { get; } // HardwareId's Substring
        int PID { get; } // HardwareId's Substring
        int OldPID { get; set; }
        string PSN { get; } //HardwareId's Substring

        int ClassId { get; }
        int SubClassId { get; }
        int ProtocolId { get; }

        string[] MountDrives { get; }
        string[] CDROMDrives { get; }

        DeviceNodeStatus Status { get; }
        DeviceNodeCapacility Capacility { get; }
        IDeviceNodeInfoList Children { get; }

        void Refresh(bool rescan);
        /// <summary>
        /// The stateChange argument is one of Enable, Disable, Restart, Start or Stop. The enum
        /// describes Restart as Disable followed by Enable.
        /// </summary>
        bool ChangeState(DeviceNodeStateChange stateChange);
        bool Eject();
        void ChangeId(string id, int pid);

        /// <summary>
        /// The IsCompatible overloads drop criteria from the right: Guid, class, subclass and
        /// protocol, down to class alone. A separate string overload takes a compatible id.
        /// </summary>
        bool IsCompatible(Guid classGuid, int classId, int subClassId, int protId);

        bool IsCompatible(int classId, int subClassId, int protId);

        bool IsCompatible(int classId, int subClassId);

        bool IsCompatible(int classId);

        bool IsCompatible(string compatibleId);
    }

    public interface IDeviceNodeInfoList : System.Collections.ICollection
    {
        IDeviceNodeInfo this[int index] { get; }
        IDeviceNodeInfo Find(string Id);
        IDeviceNodeInfo Find(int classId, int subClassId, int protId);
        IDeviceNodeInfo Find(Guid classGuid);
    }
}
