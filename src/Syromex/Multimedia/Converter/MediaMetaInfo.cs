/*
 * Holds seven text tags as plain string properties and copies them into a MetaDataInfo in one
 * AssignTo call. Values are stored as given, so null or empty tags pass through unchanged.
 */
using System;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	public class MediaMetaInfo : IMediaMetaInfo
	{
		private string artist;

		private string title;

		private string trackNumber;

		private string album;

		private string year;

		private string genre;

		private string publisher;

		public string Artist
		{
			get
			{
				return artist;
			}
			
			set
			{
				artist = value;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			
			set
			{
				title = value;
			}
		}

		public string TrackNumber
		{
			get
			{
				return trackNumber;
			}
			
			set
			{
				trackNumber = value;
			}
		}

		public string Album
		{
			get
			{
				return album;
			}
			
			set
			{
				album = value;
			}
		}

		public string Year
		{
			get
			{
				return year;
			}
			
			set
			{
				year = value;
			}
		}

		public string Genre
		{
			get
			{
				return genre;
			}
			
			set
			{
				genre = value;
			}
		}

		public string Publisher
		{
			get
			{
				return publisher;
			}
			
			set
			{
				publisher = value;
			}
		}

		/// <summary>
		/// The target comes by ref, so the caller's own variable receives the tags. All seven are
		/// overwritten, with null where a tag was never set, so any earlier values in the target
		/// are replaced.
		/// </summary>
		public void AssignTo(ref MetaDataInfo metaInfo)
		{
			metaInfo.Album = Album;
			metaInfo.Artist = Artist;
			metaInfo.Year = Year;
			metaInfo.Genre = Genre;
			metaInfo.Publisher = Publisher;
			metaInfo.Title = Title;
			metaInfo.TrackNumber = TrackNumber;
		}
	}
}
