using System;

namespace Syromex.Multimedia.Interfaces
{
	/// <summary>
	/// The stage of a conversion that the progress sink is told about.
	/// </summary>
	public enum MediaEncodingStep
	{
		Waiting,
		Finished,
		Encoding,
		ReArrange,
		Backup,
		Rename,
		Complete,
		SecondPass
	}

	// The video settings below reach the engine as plain numbers (StructMediaEncodeParam); their
	// codes are those of the device model's EPVideoResizeStyle, EPVideoInterpolationStyle, EPMPEGFormat and
	// EPTVNorm, which ZALRELIN.Conversion casts across.
	public enum VideoZoomMode
	{
	}

	public enum VideoInterpolationMode
	{
	}

	public enum MPEGFormat
	{
	}

	public enum TVNorm
	{
	}

	public enum AspectRatio
	{
	}
}
