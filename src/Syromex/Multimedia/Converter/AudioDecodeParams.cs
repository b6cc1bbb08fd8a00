/*
 * Holds which program and stream to decode audio from, plus a direct-copy flag, and turns them
 * into a DecParam only when any of them is set.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public class AudioDecodeParams : IAudioDecodeParams
	{
		private int programId;

		private int streamId;

		private bool directCopy;

		public int ProgramID
		{
			get
			{
				return programId;
			}
			
			set
			{
				programId = value;
			}
		}

		public int StreamID
		{
			get
			{
				return streamId;
			}
			
			set
			{
				streamId = value;
			}
		}

		public bool DirectCopy
		{
			get
			{
				return directCopy;
			}
			
			set
			{
				directCopy = value;
			}
		}

		/// <summary>
		/// Returns null when every field is at its default (ProgramID 0, StreamID 0, DirectCopy
		/// false). For example, StreamID 2 alone yields a DecParam with Track 2 and ProgramID 0.
		/// </summary>
		public DecParam GetDecParam()
		{
			if (ProgramID != 0 || StreamID != 0 || DirectCopy)
			{
				DecParam decParam = new DecParam();
				decParam.ProgramID = ProgramID;
				decParam.Track = StreamID;
				decParam.DirectCopy = DirectCopy;
				return decParam;
			}
			return null;
		}
	}
}
