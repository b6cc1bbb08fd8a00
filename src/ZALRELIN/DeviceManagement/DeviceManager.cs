using System;
using System.Collections.Generic;
using A;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;

namespace ZALRELIN.DeviceManagement
{
	public delegate void MobileDeviceEventHandler(IMobileDevice device);

	/// <summary>
	/// The list of plugged phones. The USB notifier reports each arrival and removal here; an
	/// Android phone gets an AndroidDevice, which the program then connects. Apple phones belong to
	/// the iOS device library.
	/// </summary>
	public static class DeviceManager
	{
		const int AppleVendorId = 0x05AC;

		static readonly List<IMobileDevice> devices = new List<IMobileDevice>();

		public static event MobileDeviceEventHandler DeviceInserted;
		public static event MobileDeviceEventHandler DeviceRemoved;

		/// <summary>
		/// A copy of the list of plugged phones.
		/// </summary>
		public static List<IMobileDevice> Devices
		{
			get { lock (devices) return new List<IMobileDevice>(devices); }
		}

		public static bool IsClosedAlldevice { get; private set; }

		public static void OnDeviceArrival(string locationId, string name, int vid, int pid, string serial, bool arrived)
		{
			IMobileDevice device;
			if (arrived)
			{
				if (vid == AppleVendorId)
					return;
				lock (devices)
				{
					if (devices.Exists(d => d.DeviceInfo.Id == locationId))
						return;
					string productName = GetUsbProductName(locationId, name);
					var node = new UsbDeviceNode(locationId, productName, vid, pid, serial);
					device = new AndroidDevice(new DeviceBaseInfo(node, null, string.Empty, productName, DevicePlatform.Android, null, null, false));
					devices.Add(device);
				}
				MobileDeviceEventHandler inserted = DeviceInserted;
				if (inserted != null)
					inserted(device);
			}
			else
			{
				lock (devices)
				{
					device = devices.Find(d => d.DeviceInfo.Id == locationId);
					if (device == null)
						return;
					devices.Remove(device);
				}
				MobileDeviceEventHandler removed = DeviceRemoved;
				if (removed != null)
					removed(device);
			}
		}

		static string GetUsbProductName(string locationId, string name)
		{
			Dictionary<string, object> info;
			object productName;
			if (DeviceHelper.allDeviceInfoDic.TryGetValue(locationId, out info) && info.TryGetValue("USB Product Name", out productName))
				return productName as string;
			return name;
		}
	}
}
