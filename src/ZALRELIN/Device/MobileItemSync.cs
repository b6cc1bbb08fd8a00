/*
 * Defines what happened to a synced item and the handler type for per-item completion.
 */
namespace ZALRELIN.Device
{
	public enum SyncItemAction
	{
		None,
		Add,
		Delete,
		Change
	}

	public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);

}
