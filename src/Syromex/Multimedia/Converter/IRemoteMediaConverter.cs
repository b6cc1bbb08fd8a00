/*
 * Full conversion job: output file, encode, clip-time and split settings, the source list and a
 * progress sink. It is driven by the inherited start, pause, resume and stop.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IRemoteMediaConverter : IMediaConvertControl
	{
		string OutputFile { get; set; }

		IMediaEncodeParams EncodeParams { get; }

		EncodeClipTime ClipTime { get; set; }

		ISplitParams SplitParams { get; }

		IConvertSourceList Sources { get; }

		IMediaConvertProgress Progress { get; set; }
	}
}
