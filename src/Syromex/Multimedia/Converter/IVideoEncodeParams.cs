/*
 * Contract for video encoding settings: codec code, frame size and rate, bitrates and VBR, scaling
 * and interpolation, compression and bit depth, MPEG format, TV norm, aspect ratio and field
 * encoding.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public interface IVideoEncodeParams
	{
		uint FourCC { get; set; }

		int Width { get; set; }

		int Height { get; set; }

		double FrameRate { get; set; }

		int Bitrate { get; set; }

		int MaxBitrate { get; set; }

		bool UseVBR { get; set; }

		VideoZoomMode ZoomMode { get; set; }

		VideoInterpolationMode InterpolationMode { get; set; }

		uint Compression { get; set; }

		int BitsDepth { get; set; }

		MPEGFormat MpegFormat { get; set; }

		TVNorm Norm { get; set; }

		AspectRatio Aspect { get; set; }

		bool FieldEnc { get; set; }
	}
}
