using System;

namespace Syromex.Multimedia.Converter
{
	/// <summary>
	/// How a source is decoded; stored with each source and handed to the media info lookup.
	/// </summary>
	public enum DEC_MODEL
	{
		Default = 0
	}

	/// <summary>
	/// How the output is split; SplitParams keeps it but reports no split targets.
	/// </summary>
	public enum SplitStyle
	{
	}
}
