/*
 * Cdecl callback signature handed to native code, carrying a task index, a progress value and an
 * extra argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia.Converter
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConvertNotificationCallback(int taskIndex, int progressVal, int lparam);
}
