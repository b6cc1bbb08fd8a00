/*
 * Ring tone uses as flags with no zero member, so combining Call and SMS gives 3.
 */
using System;

namespace ZALRELIN.Device
{
	[Flags]
	public enum RingToneTypes
	{
		Call = 1,
		SMS = 2,
		Alarm = 4
	}

}
