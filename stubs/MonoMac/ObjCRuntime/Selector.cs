// Stands in for the Objective-C runtime's selectors (sel_registerName): one handle per selector name.
using System;

namespace MonoMac.ObjCRuntime {

	/// <summary>
	/// Selector handles come from a names table, not MonoMac's sel_registerName call; selectors
	/// compare equal by handle.
	/// </summary>
	public class Selector {
		static readonly NameTable names = new NameTable (0x70000000L, 8L);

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
			return names.GetHandle (name);
		}

		internal static string NameOf (IntPtr handle)
		{
			return names.NameOf (handle);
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
