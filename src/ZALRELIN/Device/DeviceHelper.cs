using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Lookups on the USB nodes the USB notifier reports. allDeviceInfoDic holds each plugged
	/// phone's USB keys ("USB Serial Number", "idVendor", ...) by its locationID, which is also
	/// the node's device path.
	/// </summary>
	public static class DeviceHelper
	{
		public static Dictionary<string, Dictionary<string, object>> allDeviceInfoDic = new Dictionary<string, Dictionary<string, object>>();

		/// <summary>
		/// Whether another program holds the phone's USB interface. Here adb is the only user of
		/// the interface and shares it, so it is never locked.
		/// </summary>
		public static bool IsInterfaceLocked(string devicePath)
		{
			return false;
		}

		public static string GetDeviceSerialNumber(string devicePath)
		{
			Dictionary<string, object> info;
			object serial;
			if (devicePath != null && allDeviceInfoDic.TryGetValue(devicePath, out info) && info.TryGetValue("USB Serial Number", out serial))
				return serial as string;
			return null;
		}

		/// <summary>
		/// Whether driver installations started in the last seconds are still pending. This host
		/// installs no USB drivers, so none ever is.
		/// </summary>
		public static bool IsPendingInstallEvents(int seconds)
		{
			return false;
		}
	}

	internal static class NativeMethods
	{
		/// <summary>
		/// The device class of the Android USB driver's adb interface.
		/// </summary>
		public static readonly Guid AndroidWinUSBClassId = new Guid("3F966BD9-FA04-4EC5-991C-D326973B5128");
	}
}
