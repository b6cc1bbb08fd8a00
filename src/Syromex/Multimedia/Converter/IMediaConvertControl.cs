/*
 * Start, pause, resume and stop commands for a conversion. Each returns an int status, with its
 * signature preserved as declared.
 */
using System;
using System.Runtime.CompilerServices;

namespace Syromex.Multimedia.Converter
{
	public interface IMediaConvertControl
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Start();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Pause();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Resume();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Stop();
	}
}
