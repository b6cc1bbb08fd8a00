using System;

namespace Syromex.Multimedia.Interfaces
{
	/// <summary>
	/// The engine's video settings, filled by VideoEncodeParams.AssignTo.
	/// </summary>
	public struct VideoParam
	{
		public uint FourCC;
		public int Width;
		public int Height;
		public double FrameRate;
		public int Bitrate;
		public bool IsVBR;
		public int MaxBitrate;
		public VideoZoomMode ResizeStyle;
		public VideoInterpolationMode Interpolation;
		public uint Compression;
		public int BitsDepth;
		public MPEGFormat Format;
		public TVNorm Norm;
		public AspectRatio Aspect;
		public bool FieldEnc;
	}

	/// <summary>
	/// The engine's audio settings, filled by AudioEncodeParams.AssignTo.
	/// </summary>
	public struct AudioParam
	{
		public uint FourCC;
		public int SampleRate;
		public int Channels;
		public int Bitrate;
		public bool IsVBR;
		public int MaxBitrate;
		public int BitsPerSample;
	}

	/// <summary>
	/// The tags written to the output, filled by MediaMetaInfo.AssignTo.
	/// </summary>
	public struct MetaDataInfo
	{
		public string Artist;
		public string Title;
		public string TrackNumber;
		public string Album;
		public string Year;
		public string Genre;
		public string Publisher;
	}

	/// <summary>
	/// A whole job's settings, built by MediaEncodeParams.ToEncodeParam.
	/// </summary>
	public struct EncodeParam
	{
		public uint FourCC;
		public bool VideoDisable;
		public bool AudioDisable;
		public VideoParam Video;
		public AudioParam Audio;
		public MetaDataInfo metaDataInfo;
	}

	/// <summary>
	/// Which program and track of a source is decoded, from Video/AudioDecodeParams.GetDecParam.
	/// </summary>
	public class DecParam
	{
		public int ProgramID;
		public int Track;
		public bool DirectCopy;
		public int SubTrack;
	}
}
