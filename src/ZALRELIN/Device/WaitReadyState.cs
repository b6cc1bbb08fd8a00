/*
 * States that WaitReady can wait for; numbering starts at 1, so the zero default has no name.
 */
namespace ZALRELIN.Device
{
	public enum WaitReadyState
	{
		Exists = 1,
		Online = 2,
		Bootloader = 3
	}

}
