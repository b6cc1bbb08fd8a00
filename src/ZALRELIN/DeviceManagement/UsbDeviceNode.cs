/*
 * Presents a phone reported by the USB notifier as an IDeviceNodeInfo. The locationID serves as
 * both id and device path, the name fills every description member, and the class members always
 * report adb's interface. It holds no handle on the device, so Refresh does nothing and
 * ChangeState and Eject report failure.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.DeviceManagement
{
	/// <summary>
	/// A phone's USB node as the USB notifier reports it: its locationID is the node's id and
	/// device path, and the serial number is the phone's adb serial (PSN). An Android phone's node
	/// is its adb interface.
	/// </summary>
	internal class UsbDeviceNode : IDeviceNodeInfo
	{
		const int AdbClassId = 0xFF;
		const int AdbSubClassId = 0x42;
		const int AdbProtocolId = 0x01;

		string id;
		string name;
		int vid;
		int pid;
		string serial;

		public UsbDeviceNode(string locationId, string name, int vid, int pid, string serial)
		{
			this.id = locationId;
			this.name = name;
			this.vid = vid;
			this.pid = pid;
			this.serial = serial;
			// OldPID starts equal to the pid and first differs after ChangeId.
			this.OldPID = pid;
		}

		public string Id { get { return id; } }
		/// <summary>
		/// Example: vid 0x1234, pid 0xABC and serial S1 give USB\VID_1234&amp;PID_0ABC\S1.
		/// </summary>
		public string HardwareId { get { return String.Format("USB\\VID_{0:X4}&PID_{1:X4}\\{2}", vid, pid, serial); } }
		public string WpdName { get { return name; } }
		public string FriendlyName { get { return name; } }
		public string Description { get { return name; } }
		public string BusDescription { get { return name; } }
		public string DevicePath { get { return id; } }
		public string DriverKey { get { return string.Empty; } }
		public Guid ClassGuid { get { return NativeMethods.AndroidWinUSBClassId; } }
		public int VID { get { return vid; } }
		public int PID { get { return pid; } }
		public int OldPID { get; set; }
		public string PSN { get { return serial; } }
		public int ClassId { get { return AdbClassId; } }
		public int SubClassId { get { return AdbSubClassId; } }
		public int ProtocolId { get { return AdbProtocolId; } }
		public string[] MountDrives { get { return new string[0]; } }
		public string[] CDROMDrives { get { return new string[0]; } }
		public DeviceNodeStatus Status { get { return DeviceNodeStatus.OK; } }
		public DeviceNodeCapacility Capacility { get { return default(DeviceNodeCapacility); } }
		public IDeviceNodeInfoList Children { get { return null; } }

		public void Refresh(bool rescan)
		{
		}

		public bool ChangeState(DeviceNodeStateChange stateChange)
		{
			return false;
		}

		public bool Eject()
		{
			return false;
		}

		public void ChangeId(string id, int pid)
		{
			this.id = id;
			// The old pid must be saved before the new one overwrites it; with these lines
			// reversed OldPID would equal the new pid.
			this.OldPID = this.pid;
			this.pid = pid;
		}

		public bool IsCompatible(Guid classGuid, int classId, int subClassId, int protId)
		{
			return classGuid == ClassGuid && IsCompatible(classId, subClassId, protId);
		}

		public bool IsCompatible(int classId, int subClassId, int protId)
		{
			// Each narrower overload adds one check to the broader one, so the triple matches only
			// for FF, 42, 01.
			return IsCompatible(classId, subClassId) && protId == AdbProtocolId;
		}

		public bool IsCompatible(int classId, int subClassId)
		{
			return IsCompatible(classId) && subClassId == AdbSubClassId;
		}

		public bool IsCompatible(int classId)
		{
			return classId == AdbClassId;
		}

		public bool IsCompatible(string compatibleId)
		{
			// Matches only the text USB\Class_FF&SubClass_42&Prot_01, ignoring case.
			return string.Equals(compatibleId, String.Format("USB\\Class_{0:X2}&SubClass_{1:X2}&Prot_{2:X2}", AdbClassId, AdbSubClassId, AdbProtocolId), StringComparison.OrdinalIgnoreCase);
		}
	}
}
