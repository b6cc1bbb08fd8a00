/*
 * Stores video encoding settings as settable properties with no checks, and AssignTo copies all
 * fifteen into a VideoParam. Most map to a member of the same name, but the VBR, scaling,
 * interpolation and MPEG format settings map to renamed members. A width, height or frame rate of
 * zero or below is stored and passed on unchanged.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public class VideoEncodeParams : IVideoEncodeParams
	{
		/// <summary>
		/// Codec identifier held as an unsigned four-character code.
		/// </summary>
		private uint fourCC;

		private int width;

		private int height;

		/// <summary>
		/// Frames per second as a double, so fractional rates can be stored.
		/// </summary>
		private double frameRate;

		private int bitrate;

		private int maxBitrate;

		/// <summary>
		/// Passed on as VideoParam.IsVBR.
		/// </summary>
		private bool useVBR;

		/// <summary>
		/// Passed on as VideoParam.ResizeStyle.
		/// </summary>
		private VideoZoomMode zoomMode;

		/// <summary>
		/// Passed on as VideoParam.Interpolation.
		/// </summary>
		private VideoInterpolationMode interpolationMode;

		private uint compression;

		private int bitsDepth;

		/// <summary>
		/// Passed on as VideoParam.Format.
		/// </summary>
		private MPEGFormat mpegFormat;

		private TVNorm norm;

		private AspectRatio aspect;

		private bool fieldEnc;

		public uint FourCC
		{
			get
			{
				return fourCC;
			}
			
			set
			{
				fourCC = value;
			}
		}

		public int Width
		{
			get
			{
				return width;
			}
			
			set
			{
				width = value;
			}
		}

		public int Height
		{
			get
			{
				return height;
			}
			
			set
			{
				height = value;
			}
		}

		public double FrameRate
		{
			get
			{
				return frameRate;
			}
			
			set
			{
				frameRate = value;
			}
		}

		public int Bitrate
		{
			get
			{
				return bitrate;
			}
			
			set
			{
				bitrate = value;
			}
		}

		public int MaxBitrate
		{
			get
			{
				return maxBitrate;
			}
			
			set
			{
				maxBitrate = value;
			}
		}

		public bool UseVBR
		{
			get
			{
				return useVBR;
			}
			
			set
			{
				useVBR = value;
			}
		}

		public VideoZoomMode ZoomMode
		{
			get
			{
				return zoomMode;
			}
			
			set
			{
				zoomMode = value;
			}
		}

		public VideoInterpolationMode InterpolationMode
		{
			get
			{
				return interpolationMode;
			}
			
			set
			{
				interpolationMode = value;
			}
		}

		public uint Compression
		{
			get
			{
				return compression;
			}
			
			set
			{
				compression = value;
			}
		}

		public int BitsDepth
		{
			get
			{
				return bitsDepth;
			}
			
			set
			{
				bitsDepth = value;
			}
		}

		public MPEGFormat MpegFormat
		{
			get
			{
				return mpegFormat;
			}
			
			set
			{
				mpegFormat = value;
			}
		}

		public TVNorm Norm
		{
			get
			{
				return norm;
			}
			
			set
			{
				norm = value;
			}
		}

		public AspectRatio Aspect
		{
			get
			{
				return aspect;
			}
			
			set
			{
				aspect = value;
			}
		}

		public bool FieldEnc
		{
			get
			{
				return fieldEnc;
			}
			
			set
			{
				fieldEnc = value;
			}
		}

		/// <summary>
		/// The target comes by ref, so the caller's own variable is written. Every listed member is
		/// overwritten, so a setting never made here reaches VideoParam as its default, such as 0
		/// or false.
		/// </summary>
		public void AssignTo(ref VideoParam param)
		{
			param.FourCC = FourCC;
			param.Width = Width;
			param.Height = Height;
			param.FrameRate = FrameRate;
			param.Bitrate = Bitrate;
			param.IsVBR = UseVBR;
			param.MaxBitrate = MaxBitrate;
			param.ResizeStyle = ZoomMode;
			param.Interpolation = InterpolationMode;
			param.Compression = Compression;
			param.BitsDepth = BitsDepth;
			param.Format = MpegFormat;
			param.Norm = Norm;
			param.Aspect = Aspect;
			param.FieldEnc = FieldEnc;
		}
	}
}
