using System;

namespace Syromex.Multimedia.Converter.MediaBox
{
	/// <summary>
	/// A decoder stream of the earlier COM engine; RemoteMediaConverter only stores and releases it.
	/// </summary>
	public interface IMediaStream
	{
	}

	public enum MediaType
	{
		Video,
		Audio
	}

	public enum SlideClipFlags
	{
		Default
	}

	/// <summary>
	/// One progress report of the earlier COM engine; setting Cancel asks the engine to stop.
	/// </summary>
	public class MediaEncodeProgressEventArgs : EventArgs
	{
		public MediaEncodeProgressEventArgs(Syromex.Multimedia.Interfaces.MediaEncodingStep step, int percent)
		{
			Step = step;
			Percent = percent;
		}

		public Syromex.Multimedia.Interfaces.MediaEncodingStep Step { get; private set; }

		public int Percent { get; private set; }

		public bool Cancel { get; set; }
	}
}
