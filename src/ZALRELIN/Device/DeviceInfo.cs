/*
 * Holds one phone's description for the rest of the program. It combines identity and model text
 * taken from a DeviceBaseInfo by LoadBaseInfo, values a derived device library sets through the
 * protected internal setters, and USB node members passed through to the node. Most text values
 * are stored in the Hashtable _dictionary under a key string and read back with GetDictString,
 * which turns a missing or null entry into the given default; the other values are plain fields.
 * Both constructors call the virtual InitializeProperties first, so a derived class can seed
 * dictionary keys before any value is written. Each node member checks usbInfo for null and then
 * answers with a fixed fallback instead of touching the node. The protected On methods raise
 * Changed, Loaded and BatteryNotification for derived classes; nothing in this class calls them
 * itself.
 */
using System;
using System.Collections;
using System.Drawing;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Base of a phone's description: what the USB node and the DeviceBaseInfo tell, and the
	/// properties a device library fills in when it loads the phone's own data. The text
	/// properties live in the info dictionary under their names, so the dictionary lists them.
	/// The USB node members answer from the device's node (DeviceBaseInfo.USBInfo); a phone
	/// reached over Wi-Fi has none.
	/// </summary>
	public class DeviceInfo : IDeviceInfo
	{
		/// <summary>
		/// adb's USB interface: vendor class 0xFF, subclass 0x42, protocol 0x01.
		/// </summary>
		private const int AdbClassId = 0xFF;
		private const int AdbSubClassId = 0x42;
		private const int AdbProtocolId = 0x01;

		/// <summary>
		/// Text values keyed by name strings. A key appears once InitializeProperties adds it or a
		/// setter first writes it, so Keys and Count grow as properties are set. The keys for
		/// Bootloader and Baseband are "BootLoader" and "BaseBand", not the property names.
		/// </summary>
		protected Hashtable _dictionary = new Hashtable();
		/// <summary>
		/// Returned as SyncVersion; nothing in this class writes it, so only a derived class
		/// changes it.
		/// </summary>
		protected int _infoversion;

		private IDeviceNodeInfo usbInfo;
		private string id = string.Empty;
		private string psn = string.Empty;
		private string customName;
		private string displayName;
		/// <summary>
		/// WiFiAddress, Country and FirmwareVersion live in fields rather than _dictionary, so they
		/// never show up among the dictionary's keys or values.
		/// </summary>
		private string wiFiAddress;
		private string country;
		private string firmwareVersion;
		private string smallIcon;
		private string largeIcon;
		private bool isUnknown;
		private bool hasRoot;
		/// <summary>
		/// Kept apart from the node's own OldPID: ChangeId updates the node's value but never this
		/// field, which changes only through the OldPID setter.
		/// </summary>
		private int oldPID;
		private A.DevicePlatform osPlatform = A.DevicePlatform.Unknown;
		/// <summary>
		/// Starts at 0.0, and the setter maps null back to 0.0, so OSVersionCode is never null and
		/// callers can compare it without a check.
		/// </summary>
		private Version osVersionCode = new Version(0, 0);
		private Size screenSize;
		private A.BatteryState batteryStatus;
		private SyncState syncState;
		private DeviceDriverInstallState driverInstallState;

		public event SyncCompletedHandler Loaded;
		public event EventHandler Changed;
		public event BatteryNotifyEventHandler BatteryNotification;

		public DeviceInfo(DeviceBaseInfo baseInfo)
		{
			// Runs before any value is stored, so an override can add its keys first. As a virtual
			// call from a constructor it runs before the derived constructor's body, so it must
			// not rely on state that body sets.
			InitializeProperties();
			// A null baseInfo leaves every value at its initial default: empty id and PSN, Unknown
			// platform and no USB node.
			if (baseInfo != null)
				LoadBaseInfo(baseInfo);
		}

		public DeviceInfo(string id)
		{
			InitializeProperties();
			this.id = id;
		}

		/// <summary>
		/// Adds the dictionary's keys; called once, before any property is set.
		/// </summary>
		protected virtual void InitializeProperties()
		{
		}

		public void LoadBaseInfo(DeviceBaseInfo baseInfo)
		{
			// The node is replaced along with the identity, so after a reload every node member
			// answers from the new node, or from the fallbacks if the new one is null.
			this.usbInfo = baseInfo.USBInfo;
			this.id = baseInfo.Id;
			this.psn = baseInfo.PSN;
			// These four go through the setters and so land in _dictionary; the other values go
			// straight to fields.
			this.Alias = baseInfo.Alias;
			this.Manufacturer = baseInfo.Manufacturer;
			this.Brand = baseInfo.Brand;
			this.Model = baseInfo.Model;
			this.osPlatform = baseInfo.OSPlatform;
			this.smallIcon = baseInfo.SmallIcon;
			this.largeIcon = baseInfo.LargeIcon;
			this.isUnknown = baseInfo.IsUnknown;
		}

		protected string GetDictString(string key, string def)
		{
			object value = _dictionary[key];
			// The Hashtable indexer gives null both for a key never set and for one set to null;
			// both cases return def.
			return value == null ? def : value.ToString();
		}

		private void SetDict(string key, object value)
		{
			_dictionary[key] = value;
		}

		#region Description

		public string DisplayName
		{
			get
			{
				// Chooses in order: the user's CustomName, then a name a device library set, then
				// one built from brand and model. Example: Brand empty, Manufacturer "M", Model
				// "P1", Alias "a" gives "M P1(a)"; with Brand and Manufacturer both empty it gives
				// "P1(a)".
				if (!string.IsNullOrEmpty(customName))
					return customName;
				if (!string.IsNullOrEmpty(displayName))
					return displayName;
				string brand = string.IsNullOrEmpty(Brand) ? Manufacturer : Brand;
				string name = string.IsNullOrEmpty(brand) ? Model : brand + " " + Model;
				if (!string.IsNullOrEmpty(Alias))
					name += "(" + Alias + ")";
				return name;
			}
			protected internal set { displayName = value; }
		}

		public string CustomName
		{
			get { return customName; }
			set { customName = value; }
		}

		public string Alias
		{
			get { return GetDictString("Alias", string.Empty); }
			protected internal set { SetDict("Alias", value); }
		}

		public string Manufacturer
		{
			get { return GetDictString("Manufacturer", string.Empty); }
			protected internal set { SetDict("Manufacturer", value); }
		}

		public string Brand
		{
			get { return GetDictString("Brand", string.Empty); }
			protected internal set { SetDict("Brand", value); }
		}

		public string Model
		{
			get { return GetDictString("Model", string.Empty); }
			protected internal set { SetDict("Model", value); }
		}

		public string Carrier
		{
			get { return GetDictString("Carrier", string.Empty); }
			protected internal set { SetDict("Carrier", value); }
		}

		public string PhoneNumber
		{
			get { return GetDictString("PhoneNumber", string.Empty); }
			protected internal set { SetDict("PhoneNumber", value); }
		}

		public string SerialNumber
		{
			get { return GetDictString("SerialNumber", string.Empty); }
			protected internal set { SetDict("SerialNumber", value); }
		}

		public string IMEI
		{
			get { return GetDictString("IMEI", string.Empty); }
			protected internal set { SetDict("IMEI", value); }
		}

		public string IMSI
		{
			get { return GetDictString("IMSI", string.Empty); }
			protected internal set { SetDict("IMSI", value); }
		}

		public string WiFiAddress
		{
			get { return wiFiAddress; }
			protected internal set { wiFiAddress = value; }
		}

		public A.DevicePlatform OSPlatform
		{
			get { return osPlatform; }
			protected internal set { osPlatform = value; }
		}

		public string OSVersion
		{
			get { return GetDictString("OSVersion", string.Empty); }
			protected internal set { SetDict("OSVersion", value); }
		}

		public Version OSVersionCode
		{
			get { return osVersionCode; }
			protected internal set { osVersionCode = value ?? new Version(0, 0); }
		}

		public string FirmwareVersion
		{
			get { return firmwareVersion; }
			protected internal set { firmwareVersion = value; }
		}

		public string SmallIcon
		{
			get { return smallIcon; }
		}

		public string LargeIcon
		{
			get { return largeIcon; }
		}

		public Size ScreenSize
		{
			get { return screenSize; }
			protected internal set
			{
				screenSize = value;
				// Also stores a "WxH" text, such as 480x800, under "ScreenSize" so the size is
				// listed in the dictionary; the getter reads the field, not this text.
				SetDict("ScreenSize", value.Width + "x" + value.Height);
			}
		}

		public string Language
		{
			get { return GetDictString("Language", string.Empty); }
			protected internal set { SetDict("Language", value); }
		}

		public string Country
		{
			get { return country; }
			protected internal set { country = value; }
		}

		public string Bootloader
		{
			get { return GetDictString("BootLoader", string.Empty); }
			protected internal set { SetDict("BootLoader", value); }
		}

		public string Baseband
		{
			get { return GetDictString("BaseBand", string.Empty); }
			protected internal set { SetDict("BaseBand", value); }
		}

		public string BatteryLevel
		{
			get { return GetDictString("BatteryLevel", string.Empty); }
			protected internal set { SetDict("BatteryLevel", value); }
		}

		public A.BatteryState BatteryStatus
		{
			get { return batteryStatus; }
			protected internal set { batteryStatus = value; }
		}

		public bool HasRoot
		{
			get { return hasRoot; }
			protected internal set { hasRoot = value; }
		}

		public bool IsUnknown
		{
			get { return isUnknown; }
		}

		public DeviceDriverInstallState DriverInstallState
		{
			get { return driverInstallState; }
			set { driverInstallState = value; }
		}

		#endregion

		#region Sync

		public SyncState SyncState
		{
			get { return syncState; }
			protected internal set { syncState = value; }
		}

		public int SyncVersion
		{
			get { return _infoversion; }
		}

		public MobileSyncSupports SyncSupports
		{
			// Fixed at Read for every phone; it does not depend on anything loaded.
			get { return MobileSyncSupports.Read; }
		}

		/// <summary>
		/// The base has nothing of its own to load from the phone and completes at once.
		/// </summary>
		public virtual IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			return new DummyAsyncTask(true, callback, userState);
		}

		protected virtual void OnInfoChanged(EventArgs e)
		{
			// The delegate is copied first, so a handler removed on another thread between the
			// null check and the call cannot make the call hit null.
			EventHandler copy = Changed;
			if (copy != null)
				copy(this, e);
		}

		protected virtual void OnCompleted(SyncCompletedEventArgs e)
		{
			SyncCompletedHandler copy = Loaded;
			if (copy != null)
				copy(this, e);
		}

		protected virtual void OnBatteryChargeNotified(BatteryNotifyEventArgs e)
		{
			BatteryNotifyEventHandler copy = BatteryNotification;
			if (copy != null)
				copy(this, e);
		}

		#endregion

		#region USB node

		/// <summary>
		/// adb's interface of the device: the node itself or one of its children.
		/// </summary>
		public IDeviceNodeInfo FindExpectInterface()
		{
			if (usbInfo == null)
				return null;
			// The node is tried first, and its children only if it does not match; a UsbDeviceNode
			// always matches here and has no children.
			if (usbInfo.IsCompatible(AdbClassId, AdbSubClassId, AdbProtocolId))
				return usbInfo;
			return usbInfo.Children == null ? null : usbInfo.Children.Find(AdbClassId, AdbSubClassId, AdbProtocolId);
		}

		public bool GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId)
		{
			// Answers with the adb triple and an empty class GUID whether or not a node exists,
			// and always reports success.
			classGuid = Guid.Empty;
			classId = AdbClassId;
			subClassId = AdbSubClassId;
			protId = AdbProtocolId;
			return true;
		}

		public DeviceNodeStatus ExpectInterfaceStatus
		{
			get
			{
				IDeviceNodeInfo node = FindExpectInterface();
				// Unlike Status, which calls a node-less phone OK, this returns Unknown when no
				// adb interface is found.
				return node == null ? DeviceNodeStatus.Unknown : node.Status;
			}
		}

		public string Id
		{
			get { return id; }
			protected internal set { id = value; }
		}

		public virtual string PSN
		{
			get { return psn; }
			protected set { psn = value; }
		}

		public string HardwareId { get { return usbInfo == null ? string.Empty : usbInfo.HardwareId; } }
		public string WpdName { get { return usbInfo == null ? string.Empty : usbInfo.WpdName; } }
		/// <summary>
		/// The only node member whose fallback is a device value: without a node the friendly name
		/// is DisplayName rather than empty.
		/// </summary>
		public string FriendlyName { get { return usbInfo == null ? DisplayName : usbInfo.FriendlyName; } }
		public string Description { get { return usbInfo == null ? string.Empty : usbInfo.Description; } }
		public string BusDescription { get { return usbInfo == null ? string.Empty : usbInfo.BusDescription; } }
		public string DevicePath { get { return usbInfo == null ? string.Empty : usbInfo.DevicePath; } }
		public string DriverKey { get { return usbInfo == null ? string.Empty : usbInfo.DriverKey; } }
		public Guid ClassGuid { get { return usbInfo == null ? Guid.Empty : usbInfo.ClassGuid; } }
		public int VID { get { return usbInfo == null ? 0 : usbInfo.VID; } }
		public int PID { get { return usbInfo == null ? 0 : usbInfo.PID; } }

		public int OldPID
		{
			get { return oldPID; }
			set { oldPID = value; }
		}

		public int ClassId { get { return usbInfo == null ? 0 : usbInfo.ClassId; } }
		public int SubClassId { get { return usbInfo == null ? 0 : usbInfo.SubClassId; } }
		public int ProtocolId { get { return usbInfo == null ? 0 : usbInfo.ProtocolId; } }
		public string[] MountDrives { get { return usbInfo == null ? new string[0] : usbInfo.MountDrives; } }
		public string[] CDROMDrives { get { return usbInfo == null ? new string[0] : usbInfo.CDROMDrives; } }

		/// <summary>
		/// A phone with no USB node (Wi-Fi) counts as OK.
		/// </summary>
		public DeviceNodeStatus Status { get { return usbInfo == null ? DeviceNodeStatus.OK : usbInfo.Status; } }
		public DeviceNodeCapacility Capacility { get { return usbInfo == null ? default(DeviceNodeCapacility) : usbInfo.Capacility; } }
		public IDeviceNodeInfoList Children { get { return usbInfo == null ? null : usbInfo.Children; } }

		public void Refresh(bool rescan)
		{
			if (usbInfo != null)
				usbInfo.Refresh(rescan);
		}

		public bool ChangeState(DeviceNodeStateChange stateChange)
		{
			// Without a node, each of these actions reports failure rather than throwing.
			return usbInfo != null && usbInfo.ChangeState(stateChange);
		}

		public bool Eject()
		{
			return usbInfo != null && usbInfo.Eject();
		}

		public void ChangeId(string id, int pid)
		{
			// The id changes here even when there is no node; with a node, the node also gets the
			// new id and pid.
			this.id = id;
			if (usbInfo != null)
				usbInfo.ChangeId(id, pid);
		}

		public bool IsCompatible(Guid classGuid, int classId, int subClassId, int protId)
		{
			return usbInfo != null && usbInfo.IsCompatible(classGuid, classId, subClassId, protId);
		}

		public bool IsCompatible(int classId, int subClassId, int protId)
		{
			return usbInfo != null && usbInfo.IsCompatible(classId, subClassId, protId);
		}

		public bool IsCompatible(int classId, int subClassId)
		{
			return usbInfo != null && usbInfo.IsCompatible(classId, subClassId);
		}

		public bool IsCompatible(int classId)
		{
			return usbInfo != null && usbInfo.IsCompatible(classId);
		}

		public bool IsCompatible(string compatibleId)
		{
			return usbInfo != null && usbInfo.IsCompatible(compatibleId);
		}

		#endregion

		#region IDeviceInfoDictionary

		public ICollection Keys { get { return _dictionary.Keys; } }
		public ICollection Values { get { return _dictionary.Values; } }
		public object this[string key] { get { return _dictionary[key]; } }
		public bool Contains(object key) { return _dictionary.Contains(key); }
		public IDictionaryEnumerator GetEnumerator() { return _dictionary.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return _dictionary.GetEnumerator(); }
		public bool ContainsKey(string key) { return _dictionary.ContainsKey(key); }
		public bool ContainsValue(object value) { return _dictionary.ContainsValue(value); }

		public bool TryGetValue(string key, out object value)
		{
			// The Hashtable indexer gives null for a missing key, so value is null on failure. The
			// result comes from ContainsKey, so a key stored with null still returns true.
			value = _dictionary[key];
			return _dictionary.ContainsKey(key);
		}

		public int Count { get { return _dictionary.Count; } }
		public bool IsSynchronized { get { return _dictionary.IsSynchronized; } }
		public object SyncRoot { get { return _dictionary.SyncRoot; } }
		public void CopyTo(Array array, int index) { _dictionary.CopyTo(array, index); }

		#endregion
	}
}
