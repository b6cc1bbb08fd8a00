/*
 * Storage card states, in which Mounted is 0 and therefore the default value.
 */
namespace ZALRELIN.Device
{
	public enum StorageCardState
	{
		Mounted,
		Unmounted,
		Shared,
		Removed
	}

}
