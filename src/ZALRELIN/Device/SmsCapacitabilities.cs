using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Thread and Folders both equal 2, so one bit test cannot tell them apart.
	/// </summary>
	[Flags]
	public enum SmsCapacitabilities
	{
		None = 0,
		Thread = 2,
		Folders = 2,
		MMS = 8,
		MultiRecipients = 0x10,
		SendMsg = 0x20,
		Receive = 0x40,
		AddToDevice = 0x80,
		DeleteFromDevice = 0x100
	}

}
