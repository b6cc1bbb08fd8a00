using System;

namespace Syromex.Multimedia.Interfaces
{
	/// <summary>
	/// What the engine reads from a media file: its length and its programs.
	/// </summary>
	public interface IMediaInfo
	{
		double Length { get; }

		IMediaProgramInfos Programs { get; }
	}

	/// <summary>
	/// Has the same members as IMediaInfo but does not derive from it, so an IMediaInfo is wrapped
	/// in MediaFileInfo to stand here.
	/// </summary>
	public interface IMediaFileInfo
	{
		double Length { get; }

		IMediaProgramInfos Programs { get; }
	}

	/// <summary>
	/// The media info of one source file.
	/// </summary>
	public class MediaFileInfo : IMediaFileInfo
	{
		private IMediaInfo info;
		private string fileName;

		/// <summary>
		/// info must not be null, because Length and Programs read through it on every call.
		/// </summary>
		public MediaFileInfo(IMediaInfo info, string fileName)
		{
			this.info = info;
			this.fileName = fileName;
		}

		public double Length
		{
			// Not cached: every read asks the wrapped info again.
			get { return info.Length; }
		}

		public IMediaProgramInfos Programs
		{
			get { return info.Programs; }
		}
	}

	public interface IMediaProgramInfos
	{
		int Count { get; }

		IMediaProgramInfo this[int index] { get; }
	}

	public interface IMediaProgramInfo
	{
		int ID { get; }

		IMediaVideoInfos VideoStreams { get; }

		IMediaAudioInfos AudioStreams { get; }
	}

	public interface IMediaVideoInfos
	{
		int Count { get; }

		IMediaVideoInfo this[int index] { get; }
	}

	public interface IMediaAudioInfos
	{
		int Count { get; }

		IMediaAudioInfo this[int index] { get; }
	}

	public interface IMediaVideoInfo
	{
		int Id { get; }
	}

	public interface IMediaAudioInfo
	{
		int Id { get; }
	}
}
