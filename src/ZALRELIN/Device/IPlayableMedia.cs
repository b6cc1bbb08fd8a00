/*
 * Media that carries playback metadata: duration, MIME type, artist, album, genre and year.
 */
namespace ZALRELIN.Device
{
	public interface IPlayableMedia : IMedia, IDataItem, IObjectIdKeyDataItem, IMobileItemSync
	{
		double Duration { get; }
		string MimeType { get; }
		string Artist { get; }
		string Album { get; }
		string Genre { get; }
		int Year { get; }
	}
}
