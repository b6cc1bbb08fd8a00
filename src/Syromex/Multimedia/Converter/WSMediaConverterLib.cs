/*
 * Exposes the native conversion functions as static extern methods. addConvertFile passes a
 * progress callback, a source path, encode settings and an output path, while the parameterless
 * start, pause, resume, stop and cleanObject calls control the native side.
 */
using System;
using System.Runtime.InteropServices;


namespace Syromex.Multimedia.Converter
{
    public static class WSMediaConverterLib
    {
        [DllImport("@executable_path/SolroTor.dylib", EntryPoint = "cleanObject", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void cleanObject();

        /// <summary>
        /// Both strings are marshaled as BSTRs. The delegate must stay referenced on the managed
        /// side for as long as native code may call it, or the garbage collector can reclaim it and
        /// the callback will fail.
        /// </summary>
        [DllImport("@executable_path/SolroTor.dylib", EntryPoint = "addConvertFile", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void addConvertFile(ConvertNotificationCallback pCallBack, [MarshalAs(UnmanagedType.BStr)] string filePath
                                            , [MarshalAs(UnmanagedType.LPStruct)] StructMediaEncodeParam encodeParam, [MarshalAs(UnmanagedType.BStr)] string outFile);

        /// <summary>
        /// The managed names differ from the exports: start binds to startConvert, and pause, stop
        /// and resume bind to pauseConvert, stopConvert and resumeConvert.
        /// </summary>
        [DllImport("@executable_path/SolroTor.dylib", EntryPoint = "startConvert", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void start();

        [DllImport("@executable_path/SolroTor.dylib", EntryPoint = "pauseConvert", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void pause();

        [DllImport("@executable_path/SolroTor.dylib", EntryPoint = "stopConvert", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void stop();

        [DllImport("@executable_path/SolroTor.dylib", EntryPoint = "resumeConvert", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void resume();
    }
}
