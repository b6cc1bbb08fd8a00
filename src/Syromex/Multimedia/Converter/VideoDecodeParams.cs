/*
 * Holds the video program, stream and sub-stream to decode plus a direct-copy flag, and turns them
 * into a DecParam only when any of them differs from its default.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public class VideoDecodeParams : IVideoDecodeParams
	{
		private int programId;

		private int streamId;

		private bool directCopy;

		private int subStreamId;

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

		public int SubStreamID
		{
			get
			{
				return subStreamId;
			}
			
			set
			{
				subStreamId = value;
			}
		}

		/// <summary>
		/// Returns null only when all four fields are at their defaults. For example, SubStreamID 1
		/// alone gives a DecParam with SubTrack 1, Track 0 and ProgramID 0. StreamID maps to Track
		/// and SubStreamID to SubTrack.
		/// </summary>
		public DecParam GetDecParam()
		{
			if (ProgramID != 0 || StreamID != 0 || DirectCopy || SubStreamID != 0)
			{
				DecParam decParam = new DecParam();
				decParam.ProgramID = ProgramID;
				decParam.Track = StreamID;
				decParam.DirectCopy = DirectCopy;
				decParam.SubTrack = SubStreamID;
				return decParam;
			}
			return null;
		}
	}
}
