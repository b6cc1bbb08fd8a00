/*
 * Shared sync vocabulary: supported methods and directions as flags, result and state values, and
 * the page and completion handler types.
 */
using System;

namespace ZALRELIN.Device
{
	[Flags]
	public enum MobileSyncMethods
	{
		None = 0,
		Batch = 1,
		Smart = 2,
		/// <summary>
		/// All equals Batch|Smart only; Transaction, Load and Save are separate bits, so All &amp;
		/// Transaction is 0.
		/// </summary>
		All = 3,
		Transaction = 4,
		Load = 8,
		Save = 16
	}

	[Flags]
	public enum MobileSyncSupports
	{
		None = 0,
		Read = 1,
		Write = 2,
		/// <summary>
		/// ReadWrite equals Read|Write.
		/// </summary>
		ReadWrite = 3
	}

	public enum SyncResult
	{
		Unknown,
		Success,
		Failed,
		Timeout,
		Cancelled
	}

	public enum SyncState
	{
		None,
		Loading,
		Loaded,
		Saving,
		Error
	}

	public delegate void SyncPageReadHandler(object sender, SyncPageReadEventArgs e);

	public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

}
