/*
 * Split style and limit, with a read-only target count and a string for each index.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface ISplitParams
	{
		SplitStyle Style { get; set; }

		uint Limit { get; set; }

		int TargetCount { get; }

		string this[int index] { get; }
	}
}
