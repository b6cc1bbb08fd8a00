// Stand-in for the iOS device library (ZALRELIN.Device.IOS), which is not part of this program's
// source: it holds only the members the program calls and serves no iOS phone.
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// The iOS device listener. No iOS phone is served here, so listening finds none.
	/// </summary>
	public class IOSDeviceManager
	{
		static readonly IOSDeviceManager instance = new IOSDeviceManager();

		public static IOSDeviceManager GetInstance()
		{
			return instance;
		}

		public void StartListen()
		{
		}
	}

	/// <summary>
	/// What the program asks of an iOS phone's info. Nothing implements it, since no iOS phone is served.
	/// </summary>
	public interface IIOSDeviceInfo : IDeviceInfo
	{
		string DeviceClass { get; }

		/// <summary>0 when the phone's backups are not encrypted; -1 when they are; -35 when the phone is locked.</summary>
		int IsOpenEncryBackup();

		bool IsOpenFindMyiPhone();
	}
}
