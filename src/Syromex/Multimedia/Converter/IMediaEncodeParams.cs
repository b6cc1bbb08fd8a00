/*
 * Overall encode settings: output file code, two-pass flag, per-track disable flags, the video,
 * audio and metadata settings, and a read-only disk-space estimate.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IMediaEncodeParams
	{
		uint FileFourCC { get; set; }

		bool UseTwoPass { get; set; }

		long EstimateDiskSpace { get; }

		bool DisableVideo { get; set; }

		bool DisableAudio { get; set; }

		IVideoEncodeParams VideoEncodeParams { get; }

		IAudioEncodeParams AudioEncodeParams { get; }

		IMediaMetaInfo MetaInfo { get; }
	}
}
