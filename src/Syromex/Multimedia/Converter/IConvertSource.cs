/*
 * One input file for conversion. Its name, decode model and time window are exposed alongside its
 * decode parameters and read-only video, audio and file information.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public interface IConvertSource
	{
		string FileName { get; }

		DEC_MODEL DecodeModel { get; set; }

		IVideoDecodeParams VideoDecodeParams { get; }

		IAudioDecodeParams AudioDecodeParams { get; }

		double TimeStart { get; set; }

		double TimeLength { get; set; }

		IMediaVideoInfo VideoInfo { get; }

		IMediaAudioInfo AudioInfo { get; }

		IMediaFileInfo MediaInfo { get; }
	}
}
