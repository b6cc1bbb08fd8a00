// Stands in for the Objective-C runtime (libobjc) and MonoMac's bridge to it: every object has a
// handle (the same handle always gives the same object back), and objc_msgSend reaches either the
// [Export]/[Action] method of a managed object or the native stand-in registered under the object's
// class name (stubs/MonoMac/StandIns). Each message that reaches a native stand-in prints one line:
// "ClassName selector arg1 arg2 ...".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using MonoMac.Foundation;
using MonoMac.Host;

namespace MonoMac.ObjCRuntime {

	public class ObjCException : Exception {
		public ObjCException (string message) : base (message)
		{
		}
	}

	// Marks a class of this assembly as the native implementation of an Objective-C class.
	[AttributeUsage (AttributeTargets.Class)]
	sealed class NativeClassAttribute : Attribute {
		public NativeClassAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	// The native half of an object whose class is implemented by a stand-in.
	abstract class NativeObject {
		public IntPtr Self { get; internal set; }

		public string ClassName {
			get { return GetType ().GetCustomAttribute<NativeClassAttribute> ().Name; }
		}
	}

	public static class Runtime {
		class Entry {
			public NSObject Managed;
			public NativeObject Native;
		}

		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly object gate = new object ();
		static readonly Dictionary<IntPtr, Entry> entries = new Dictionary<IntPtr, Entry> ();
		static readonly ConcurrentDictionary<string, MethodInfo> methods = new ConcurrentDictionary<string, MethodInfo> ();
		static readonly Dictionary<string, Type> natives = typeof (Runtime).Assembly.GetTypes ()
			.Where (t => t.IsDefined (typeof (NativeClassAttribute), false))
			.ToDictionary (t => t.GetCustomAttribute<NativeClassAttribute> ().Name);
		static long lastHandle = 0x100000;

		// alloc: a new handle for a managed object, with the native half of its class if a stand-in
		// implements the nearest registered class.
		internal static IntPtr Alloc (NSObject obj)
		{
			var handle = (IntPtr) Interlocked.Add (ref lastHandle, 16);
			var entry = new Entry { Managed = obj };
			for (var t = obj.GetType (); t != null && t != typeof (object); t = t.BaseType) {
				var reg = t.GetCustomAttribute<RegisterAttribute> (false);
				if (reg != null && reg.Name != null && natives.TryGetValue (reg.Name, out var native)) {
					entry.Native = (NativeObject) Activator.CreateInstance (native, true);
					entry.Native.Self = handle;
					break;
				}
			}
			lock (gate)
				entries [handle] = entry;
			return handle;
		}

		internal static void Attach (IntPtr handle, NSObject obj)
		{
			if (handle == IntPtr.Zero)
				return;
			lock (gate) {
				if (!entries.TryGetValue (handle, out var entry))
					entries [handle] = entry = new Entry ();
				entry.Managed = obj;
			}
		}

		// A managed object's handle changed (init may return another object).
		internal static void Move (IntPtr from, IntPtr to, NSObject obj)
		{
			lock (gate) {
				entries.TryGetValue (from, out var old);
				if (to != IntPtr.Zero) {
					if (!entries.TryGetValue (to, out var entry))
						entries [to] = entry = new Entry { Native = old?.Native };
					entry.Managed = obj;
				}
				if (from != to)
					entries.Remove (from);
			}
		}

		internal static void Release (IntPtr handle)
		{
			lock (gate)
				entries.Remove (handle);
		}

		public static NSObject GetNSObject (IntPtr handle)
		{
			lock (gate)
				return entries.TryGetValue (handle, out var entry) ? entry.Managed : null;
		}

		// The message send. A receiver of handle+1 is an objc_super: the search starts at the native
		// class and skips the managed overrides.
		public static object Send (IntPtr receiver, IntPtr selector, params object[] args)
		{
			string sel = Selector.NameOf (selector) ?? throw new ObjCException ("unknown selector 0x" + selector.ToString ("x"));
			bool toSuper = ((long) receiver & 15) == 1;
			if (toSuper)
				receiver -= 1;
			if (receiver == IntPtr.Zero)
				return null;
			string className = Class.NameOf (receiver);
			if (className != null) {
				natives.TryGetValue (className, out var type);
				var m = type == null ? null : Find (type, sel, true);
				if (m == null)
					throw new ObjCException ("+[" + className + " " + sel + "]: unrecognized selector");
				return Call (m, null, className, sel, args);
			}
			Entry entry;
			lock (gate)
				entries.TryGetValue (receiver, out entry);
			if (entry == null)
				throw new ObjCException (sel + " sent to an unknown object 0x" + receiver.ToString ("x"));
			if (sel == "init" || sel == "initWithCoder:")
				return receiver;
			if (!toSuper && entry.Managed != null) {
				var m = FindManaged (entry.Managed.GetType (), sel);
				if (m != null)
					return Call (m, entry.Managed, null, sel, args);
			}
			if (entry.Native != null) {
				var m = Find (entry.Native.GetType (), sel, false);
				if (m != null)
					return Call (m, entry.Native, entry.Native.ClassName, sel, args);
			}
			throw new ObjCException ("-[" + (entry.Native?.ClassName ?? entry.Managed?.GetType ().Name) + " " + sel + "]: unrecognized selector");
		}

		public static object Send (NSObject receiver, string selector, params object[] args)
		{
			return Send (receiver == null ? IntPtr.Zero : receiver.Handle, Selector.GetHandle (selector), args);
		}

		public static bool RespondsTo (IntPtr receiver, string selector)
		{
			Entry entry;
			lock (gate)
				entries.TryGetValue (receiver, out entry);
			if (entry == null)
				return false;
			return (entry.Managed != null && FindManaged (entry.Managed.GetType (), selector) != null)
				|| (entry.Native != null && Find (entry.Native.GetType (), selector, false) != null);
		}

		// The managed method for a selector: declared with [Export]/[Action], or overriding one that
		// is. Bindings of native classes and [Model] classes have no implementation of their own.
		internal static MethodInfo FindManaged (Type type, string sel)
		{
			return methods.GetOrAdd (type.AssemblyQualifiedName + " " + sel, key => {
				for (var t = type; t != null && t != typeof (object); t = t.BaseType) {
					if (t.IsDefined (typeof (ModelAttribute), false))
						continue;
					var reg = t.GetCustomAttribute<RegisterAttribute> (false);
					if (reg != null && reg.IsWrapper && t.Assembly != typeof (Runtime).Assembly)
						continue;
					foreach (var m in t.GetMethods (Members | BindingFlags.Instance))
						if (SelectorOf (m) == sel)
							return m;
				}
				return null;
			});
		}

		static MethodInfo Find (Type native, string sel, bool isStatic)
		{
			return methods.GetOrAdd (native.FullName + (isStatic ? " +" : " -") + sel, key =>
				native.GetMethods (BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
					.FirstOrDefault (m => m.GetCustomAttribute<ExportAttribute> (false)?.Selector == sel));
		}

		static string SelectorOf (MethodInfo m)
		{
			var export = m.GetCustomAttribute<ExportAttribute> (false) ?? m.GetBaseDefinition ().GetCustomAttribute<ExportAttribute> (false);
			return export?.Selector;
		}

		static object Call (MethodInfo m, object target, string nativeClass, string sel, object[] args)
		{
			var ps = m.GetParameters ();
			if (ps.Length != args.Length)
				throw new ObjCException (sel + " takes " + ps.Length + " arguments, not " + args.Length);
			var values = new object [args.Length];
			for (int i = 0; i < args.Length; i++)
				values [i] = Convert (args [i], ps [i].ParameterType);
			if (nativeClass != null)
				TextUI.Print (nativeClass + " " + sel + string.Concat (values.Select (v => " " + Format (v))));
			try {
				return m.Invoke (target, values);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
				throw;
			}
		}

		// Turns a value as it crosses the bridge (a handle, a number, a typed line's word) into the
		// type a method takes.
		internal static object Convert (object v, Type t)
		{
			if (t == typeof (object))
				return v;
			if (v == null)
				return t.IsValueType ? Activator.CreateInstance (t) : null;
			if (t.IsInstanceOfType (v))
				return v;
			if (v is string s) {
				if (t == typeof (bool))
					return s == "1" || s.Equals ("true", StringComparison.OrdinalIgnoreCase) || s.Equals ("yes", StringComparison.OrdinalIgnoreCase);
				if (t.IsEnum) {
					if (int.TryParse (s, out var n))
						return Enum.ToObject (t, n);
					// A member by its name, or by its last part (Contacts for kTransferContent_Contacts).
					var name = Enum.GetNames (t).FirstOrDefault (e => e.Equals (s, StringComparison.OrdinalIgnoreCase) || e.EndsWith ("_" + s, StringComparison.OrdinalIgnoreCase));
					return name != null ? Enum.Parse (t, name) : throw new FormatException (t.Name + " has no " + s);
				}
				if (t.IsAssignableFrom (typeof (NSString)))
					return new NSString (s);
				if (t == typeof (IntPtr))
					return NSString.CreateNative (s);
				return System.Convert.ChangeType (s, t, CultureInfo.InvariantCulture);
			}
			if (v is IntPtr p) {
				if (t == typeof (string))
					return NSString.FromHandle (p);
				if (typeof (NSObject).IsAssignableFrom (t)) {
					var obj = GetNSObject (p);
					return t.IsInstanceOfType (obj) ? obj : null;
				}
				v = (long) p;
			}
			if (v is NSObject o) {
				if (t == typeof (IntPtr))
					return o.Handle;
				if (t == typeof (string))
					return o.ToString ();
				if (o is NSNumber number)
					v = number.Value;
			}
			if (v is bool b)
				v = b ? 1 : 0;
			if (v is Enum)
				v = System.Convert.ToInt64 (v);
			if (t == typeof (IntPtr))
				return new IntPtr (System.Convert.ToInt64 (v));
			if (t.IsEnum)
				return Enum.ToObject (t, System.Convert.ToInt64 (v));
			if (t == typeof (bool))
				return System.Convert.ToDouble (v) != 0;
			return System.Convert.ChangeType (v, t, CultureInfo.InvariantCulture);
		}

		internal static string Format (object v)
		{
			switch (v) {
			case null:
				return "nil";
			case bool b:
				return b ? "1" : "0";
			case float f:
				return f.ToString ("0.###", CultureInfo.InvariantCulture);
			case double d:
				return d.ToString ("0.###", CultureInfo.InvariantCulture);
			case Enum e:
				return System.Convert.ToInt64 (e).ToString (CultureInfo.InvariantCulture);
			case IntPtr p:
				return "0x" + p.ToString ("x");
			}
			var s = System.Convert.ToString (v, CultureInfo.InvariantCulture) ?? "nil";
			return s.Length == 0 || s.Any (char.IsWhiteSpace) ? "\"" + s + "\"" : s;
		}
	}
}
