// Stands in for the Objective-C runtime's classes (objc_getClass): one handle per class name, and the
// class name of a managed type (its [Register] name, or its own name).
using System;
using System.Collections.Generic;
using System.Reflection;
using MonoMac.Foundation;

namespace MonoMac.ObjCRuntime {

	public class Class {
		static readonly object gate = new object ();
		static readonly Dictionary<string, IntPtr> byName = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> byHandle = new Dictionary<IntPtr, string> ();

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
			lock (gate) {
				if (!byName.TryGetValue (name, out var handle)) {
					handle = (IntPtr) (0x60000000L + 16L * byName.Count);
					byName [name] = handle;
					byHandle [handle] = name;
				}
				return handle;
			}
		}

		internal static string NameOf (IntPtr handle)
		{
			lock (gate)
				return byHandle.TryGetValue (handle, out var name) ? name : null;
		}

		internal static string NameOf (Type type)
		{
			var reg = type.GetCustomAttribute<RegisterAttribute> (false);
			return reg != null && reg.Name != null ? reg.Name : type.Name;
		}
	}
}
