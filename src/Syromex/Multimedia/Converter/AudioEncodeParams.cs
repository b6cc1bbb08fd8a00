/*
 * Stores audio encoding settings as plain settable properties and copies them into an AudioParam
 * in one AssignTo call. Nothing is checked or converted on set, so whatever a caller stores
 * reaches AudioParam unchanged.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public class AudioEncodeParams : IAudioEncodeParams
	{
		/// <summary>
		/// Codec identifier held as an unsigned four-character code.
		/// </summary>
		private uint fourCC;

		private int sampleRate;

		private int channels;

		private int bitrate;

		private bool useVBR;

		private int maxBitrate;

		private int bitsPerSample;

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

		public int SampleRate
		{
			get
			{
				return sampleRate;
			}
			
			set
			{
				sampleRate = value;
			}
		}

		public int Channels
		{
			get
			{
				return channels;
			}
			
			set
			{
				channels = value;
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

		public int BitsPerSample
		{
			get
			{
				return bitsPerSample;
			}
			
			set
			{
				bitsPerSample = value;
			}
		}

		/// <summary>
		/// The target comes by ref, so the seven assignments write into the caller's own variable.
		/// UseVBR lands in IsVBR, and the other properties go to members of the same name.
		/// </summary>
		public void AssignTo(ref AudioParam param)
		{
			param.FourCC = FourCC;
			param.SampleRate = SampleRate;
			param.Channels = Channels;
			param.Bitrate = Bitrate;
			param.IsVBR = UseVBR;
			param.MaxBitrate = MaxBitrate;
			param.BitsPerSample = BitsPerSample;
		}
	}
}
