/*
 * Options with a settable container four-character code and a read-only split output file name.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IMediaConvertOptions
	{
		uint ContainerFourCC { get; set; }

		string SplitOutFile { get; }
	}
}
