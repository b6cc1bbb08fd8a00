/*
 * Seven settable text tags for the output, such as artist, title, album and year, all kept as
 * strings.
 */
using System;

namespace Syromex.Multimedia.Converter
{
	public interface IMediaMetaInfo
	{
		string Artist { get; set; }

		string Title { get; set; }

		string TrackNumber { get; set; }

		string Album { get; set; }

		string Year { get; set; }

		string Genre { get; set; }

		string Publisher { get; set; }
	}
}
