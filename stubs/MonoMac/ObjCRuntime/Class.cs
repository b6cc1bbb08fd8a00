// Stands in for the Objective-C runtime's classes (objc_getClass): one handle per class name, and the
// class name of a managed type (its [Register] name, or its own name).
using System;
using System.Reflection;
using MonoMac.Foundation;

namespace MonoMac.ObjCRuntime {

	public class Class {
		static readonly NameTable names = new NameTable (0x60000000L, 16L);

		public Class (string name)
		{
			Handle = GetHandle (name);
		}

		public Class (IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }

		public string Name {
			get { return NameOf (Handle); }
		}

		public static IntPtr GetHandle (string name)
		{
			return names.GetHandle (name);
		}

		internal static string NameOf (IntPtr handle)
		{
			return names.NameOf (handle);
		}

		internal static string NameOf (Type type)
		{
			var reg = type.GetCustomAttribute<RegisterAttribute> (false);
			return reg != null && reg.Name != null ? reg.Name : type.Name;
		}
	}
}
