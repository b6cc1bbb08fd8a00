// Stands in for MonoMac's Messaging: each objc_msgSend / objc_msgSendSuper variant goes through the
// stand-in runtime's message send (Runtime.Send); an objc_super is the receiver's SuperHandle.
using System;

namespace MonoMac.ObjCRuntime {

	/// <summary>
	/// Each variant hands its receiver, selector and arguments to Runtime.Send in managed code,
	/// where MonoMac's variants call libobjc directly. The typed variants then turn whatever object
	/// comes back into their return type through Runtime.Convert. The Super variants do exactly
	/// what their plain twins do: MonoMac's take a pointer to an objc_super struct, but here the
	/// receiver is passed on unchanged, so a send goes to super only when that value is an object's
	/// handle plus one, which Runtime.Send detects.
	/// </summary>
	public static class Messaging {
		public static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector) => Ptr (Runtime.Send (receiver, selector));
		public static IntPtr IntPtr_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Ptr (Runtime.Send (receiver, selector));
		public static IntPtr IntPtr_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Ptr (Runtime.Send (receiver, selector, arg1));
		public static IntPtr IntPtr_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Ptr (Runtime.Send (receiver, selector, arg1));
		public static IntPtr IntPtr_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Ptr (Runtime.Send (receiver, selector, arg1, arg2));
		public static IntPtr IntPtr_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Ptr (Runtime.Send (receiver, selector, arg1, arg2));
		public static IntPtr IntPtr_objc_msgSend_IntPtr_int_int (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2, int arg3) => Ptr (Runtime.Send (receiver, selector, arg1, arg2, arg3));
		public static IntPtr IntPtr_objc_msgSendSuper_IntPtr_int_int (IntPtr receiver, IntPtr selector, IntPtr arg1, int arg2, int arg3) => Ptr (Runtime.Send (receiver, selector, arg1, arg2, arg3));
		public static IntPtr IntPtr_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1) => Ptr (Runtime.Send (receiver, selector, arg1));
		public static IntPtr IntPtr_objc_msgSendSuper_int (IntPtr receiver, IntPtr selector, int arg1) => Ptr (Runtime.Send (receiver, selector, arg1));
		public static IntPtr IntPtr_objc_msgSend_int_IntPtr (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2) => Ptr (Runtime.Send (receiver, selector, arg1, arg2));
		public static IntPtr IntPtr_objc_msgSendSuper_int_IntPtr (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2) => Ptr (Runtime.Send (receiver, selector, arg1, arg2));

		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector) => Bool (Runtime.Send (receiver, selector));
		public static bool bool_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Bool (Runtime.Send (receiver, selector));
		public static bool bool_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Bool (Runtime.Send (receiver, selector, arg1, arg2));
		public static bool bool_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Bool (Runtime.Send (receiver, selector, arg1, arg2));
		public static bool bool_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, int arg5) => Bool (Runtime.Send (receiver, selector, arg1, arg2, arg3, arg4, arg5));
		public static bool bool_objc_msgSendSuper_IntPtr_IntPtr_IntPtr_IntPtr_int (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, int arg5) => Bool (Runtime.Send (receiver, selector, arg1, arg2, arg3, arg4, arg5));

		public static int int_objc_msgSend (IntPtr receiver, IntPtr selector) => Int (Runtime.Send (receiver, selector));
		public static int int_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Int (Runtime.Send (receiver, selector));
		public static int int_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Int (Runtime.Send (receiver, selector, arg1));
		public static int int_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Int (Runtime.Send (receiver, selector, arg1));

		public static void void_objc_msgSend (IntPtr receiver, IntPtr selector) => Runtime.Send (receiver, selector);
		public static void void_objc_msgSendSuper (IntPtr receiver, IntPtr selector) => Runtime.Send (receiver, selector);
		public static void void_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSend_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSendSuper_IntPtr_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_IntPtr_bool (IntPtr receiver, IntPtr selector, IntPtr arg1, bool arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSendSuper_IntPtr_bool (IntPtr receiver, IntPtr selector, IntPtr arg1, bool arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_bool (IntPtr receiver, IntPtr selector, bool arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_bool (IntPtr receiver, IntPtr selector, bool arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSend_float (IntPtr receiver, IntPtr selector, float arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_float (IntPtr receiver, IntPtr selector, float arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSendSuper_int (IntPtr receiver, IntPtr selector, int arg1) => Runtime.Send (receiver, selector, arg1);
		public static void void_objc_msgSend_int_IntPtr (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSendSuper_int_IntPtr (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_int_IntPtr_int (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2, int arg3) => Runtime.Send (receiver, selector, arg1, arg2, arg3);
		public static void void_objc_msgSendSuper_int_IntPtr_int (IntPtr receiver, IntPtr selector, int arg1, IntPtr arg2, int arg3) => Runtime.Send (receiver, selector, arg1, arg2, arg3);
		public static void void_objc_msgSend_int_bool (IntPtr receiver, IntPtr selector, int arg1, bool arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSendSuper_int_bool (IntPtr receiver, IntPtr selector, int arg1, bool arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_int_float (IntPtr receiver, IntPtr selector, int arg1, float arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSendSuper_int_float (IntPtr receiver, IntPtr selector, int arg1, float arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSendSuper_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2) => Runtime.Send (receiver, selector, arg1, arg2);
		public static void void_objc_msgSend_int_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2, int arg3) => Runtime.Send (receiver, selector, arg1, arg2, arg3);
		public static void void_objc_msgSendSuper_int_int_int (IntPtr receiver, IntPtr selector, int arg1, int arg2, int arg3) => Runtime.Send (receiver, selector, arg1, arg2, arg3);

		/// <summary>
		/// A null result, from a nil receiver or a void method, becomes IntPtr.Zero, false or 0
		/// here, because Convert gives the default of a value type for null.
		/// </summary>
		static IntPtr Ptr (object r) => (IntPtr) Runtime.Convert (r, typeof (IntPtr));
		static bool Bool (object r) => (bool) Runtime.Convert (r, typeof (bool));
		static int Int (object r) => (int) Runtime.Convert (r, typeof (int));
	}
}
