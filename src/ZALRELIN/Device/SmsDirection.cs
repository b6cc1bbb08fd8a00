/*
 * Message direction, in which Inbox is 0 and therefore the default value.
 */
namespace ZALRELIN.Device
{
	public enum SmsDirection
	{
		Inbox,
		Outbox
	}

}
