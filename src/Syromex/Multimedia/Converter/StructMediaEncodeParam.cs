/*
 * Flat value-type record that gathers container, video, audio and rectangle settings in one struct
 * for native calls.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	/// <summary>
	/// C# structs lay out fields sequentially by default, so the marshaled layout follows this
	/// order; reordering or retyping a field changes what native code reads.
	/// </summary>
	public struct StructMediaEncodeParam
	{
		public ulong FourCC;

		public ulong videoFourCC;

		public int nWidth;

		public int nHeight;

		public ulong dFrameRate;

		public int nBitrate;

		public int bIsVBR;

		public int nMaxBitrate;

		public uint nResizeStyle;

		public uint nInterpolation;

		public ulong dwCompression;

		public int nBitsDepth;

		public ulong dwFormat;

		public ulong dwNorm;

		public ulong dwAspect;

		public int bFieldEnc;

		public ulong audioFourCC;

		public int nSampleRate;

		public int nChannels;

		public int nBitsPerSample;

		public int autoBitrate;

		/// <summary>
		/// Edges of a rectangle, given as left, top, right and bottom.
		/// </summary>
		public ulong left;

		public ulong top;

		public ulong right;

		public ulong bottom;
	}
}
