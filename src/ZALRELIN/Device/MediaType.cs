/*
 * Defines the broad media kind and a flag set of media categories.
 */
using System;

namespace ZALRELIN.Device
{
	public enum MediaType
	{
		Unknown = 0,
		Audio = 1,
		Video = 2,
		Image = 3,
		App = 4
	}

	/// <summary>
	/// Photo and CameraPhoto share the value 4, so the two cannot be told apart once stored. There
	/// is no zero member, so default(MediaCategoryType) has no name.
	/// </summary>
	[Flags]
    public enum MediaCategoryType
    {
        Music = 1,
        Movie = 2,
        Photo = 4,
        CameraPhoto = 4,
        CameraVideo = 8,
        Tones = 16,
        VoiceMemos = 32,
        Podcast = 64,
        iTunesU = 128,
        MusicVideo = 256,
        TVShow = 512,
        AudioBook = 1024,
        HomeVideos = 2048
    }

}
