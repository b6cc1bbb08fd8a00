// Stands in for the Objective-C runtime's selectors (sel_registerName): one handle per selector name.
using System;
using System.Collections.Generic;

namespace MonoMac.ObjCRuntime {

	public class Selector {
		static readonly object gate = new object ();
		static readonly Dictionary<string, IntPtr> byName = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> byHandle = new Dictionary<IntPtr, string> ();

		public static readonly IntPtr Init = GetHandle ("init");
		public static readonly IntPtr InitWithCoder = GetHandle ("initWithCoder:");

		public Selector (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public IntPtr Handle { get; }
		public string Name { get; }

		public static IntPtr GetHandle (string name)
		{
			lock (gate) {
				if (!byName.TryGetValue (name, out var handle)) {
					handle = (IntPtr) (0x70000000L + 8L * byName.Count);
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

		public static bool operator == (Selector a, Selector b)
		{
			if (ReferenceEquals (a, null))
				return ReferenceEquals (b, null);
			return !ReferenceEquals (b, null) && a.Handle == b.Handle;
		}

		public static bool operator != (Selector a, Selector b)
		{
			return !(a == b);
		}

		public override bool Equals (object obj)
		{
			return obj is Selector s && s.Handle == Handle;
		}

		public override int GetHashCode ()
		{
			return Handle.GetHashCode ();
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}
