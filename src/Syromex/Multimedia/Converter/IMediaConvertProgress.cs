/*
 * Progress sink called with the current encoding step and a progress value against its maximum; it
 * returns an int status.
 */
using System;
using Syromex.Multimedia.Interfaces;
using System.Runtime.CompilerServices;


namespace Syromex.Multimedia.Converter
{
	public interface IMediaConvertProgress
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int OnProgress(MediaEncodingStep step, int progress, int progressMax);
	}
}
