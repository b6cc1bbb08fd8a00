/*
 * Tells a one-to-one chat from a group chat; Chat is 0 and therefore the default value.
 */
namespace ZALRELIN.Device
{
	public enum SmsChatType
	{
		Chat,
		GroupChat
	}

}
