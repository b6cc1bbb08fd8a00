/*
 * Contract for choosing the audio program and stream to decode, with a direct-copy flag.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IAudioDecodeParams
	{
		int ProgramID { get; set; }

		int StreamID { get; set; }

		bool DirectCopy { get; set; }
	}
}
