/*
 * Bit flags for SMS features a device supports, combined with bitwise OR.
 */
using System;

namespace ZALRELIN.Device
{
	[Flags]
	public enum SmsCapacitabilities
	{
		/// <summary>
		/// Zero means no feature, so test the other members with a mask.
		/// </summary>
		None = 0,
		Thread = 2,
		Folders = 4,
		MMS = 8,
		MultiRecipients = 0x10,
		SendMsg = 0x20,
		Receive = 0x40,
		AddToDevice = 0x80,
		DeleteFromDevice = 0x100
	}

}
