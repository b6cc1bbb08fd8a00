/*
 * Message send states with explicit values from 0 to 6, None being zero.
 */
namespace ZALRELIN.Device
{
	public enum SmsSendState
	{
		None = 0,
		InBox = 1,
		Sent = 2,
		Draft = 3,
		Pending = 4,
		Fail = 5,
		Sending = 6
	}

}
