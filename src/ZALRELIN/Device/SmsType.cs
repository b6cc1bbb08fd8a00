/*
 * Message kinds, in which SMS is 0 and therefore the default value.
 */
namespace ZALRELIN.Device
{
	public enum SmsType
	{
		SMS,
		MMS,
		VCard,
		iMessage
	}

}
