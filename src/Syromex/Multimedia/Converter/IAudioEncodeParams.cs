/*
 * Contract for audio encoding settings: codec four-character code, sample rate, channels,
 * bitrates, VBR and sample width.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IAudioEncodeParams
	{
		uint FourCC { get; set; }

		int SampleRate { get; set; }

		int Channels { get; set; }

		int Bitrate { get; set; }

		bool UseVBR { get; set; }

		int MaxBitrate { get; set; }

		int BitsPerSample { get; set; }
	}
}
