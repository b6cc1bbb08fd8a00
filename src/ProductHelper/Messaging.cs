/*
 * Forwards two bool-returning message sends, each taking four pointer arguments and one int, to
 * MonoMac's Messaging. It also records its own assembly for the binding-mode checks.
 */
using System;
using System.Runtime.InteropServices;
namespace ProductHelper {
	public unsafe class Messaging {
		const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
		public static bool bool_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, int arg5) => MonoMac.ObjCRuntime.Messaging.bool_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_int (receiver, selector, arg1, arg2, arg3, arg4, arg5);
		public static bool bool_objc_msgSendSuper_IntPtr_IntPtr_IntPtr_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, int arg5) => MonoMac.ObjCRuntime.Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr_IntPtr_IntPtr_int (receiver, selector, arg1, arg2, arg3, arg4, arg5);
		/// <summary>
		/// Binding constructors compare this against GetType().Assembly to choose between direct
		/// sends and sends to the superclass.
		/// </summary>
		internal static System.Reflection.Assembly this_assembly = typeof (Messaging).Assembly;
	}
}
