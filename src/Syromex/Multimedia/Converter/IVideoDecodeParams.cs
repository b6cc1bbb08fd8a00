/*
 * Same as the audio decode contract, with an extra sub-stream ID for video.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IVideoDecodeParams
	{
		int ProgramID { get; set; }

		int StreamID { get; set; }

		bool DirectCopy { get; set; }

		int SubStreamID { get; set; }
	}
}
