// Stands in for MonoMac's NSObject: the managed side of an Objective-C object, known to the stand-in
// runtime by its handle.
using System;
using MonoMac.ObjCRuntime;

namespace MonoMac.Foundation {

	public class NSObjectFlag {
		public static readonly NSObjectFlag Empty = null;

		NSObjectFlag ()
		{
		}
	}

	[Register ("NSObject", true)]
	public class NSObject : IDisposable {
		IntPtr handle;

		public NSObject ()
		{
			handle = Runtime.Alloc (this);
		}

		public NSObject (NSObjectFlag x)
		{
			handle = Runtime.Alloc (this);
		}

		public NSObject (IntPtr handle)
		{
			this.handle = handle;
			Runtime.Attach (handle, this);
		}

		public IntPtr Handle {
			get { return handle; }
			set {
				if (value == handle)
					return;
				Runtime.Move (handle, value, this);
				handle = value;
			}
		}

		// An objc_super for this object: the search for the method starts at the native class.
		public IntPtr SuperHandle {
			get { return handle == IntPtr.Zero ? IntPtr.Zero : handle + 1; }
		}

		public bool IsDirectBinding { get; set; }

		public virtual IntPtr ClassHandle {
			get { return Class.GetHandle (Class.NameOf (GetType ())); }
		}

		public virtual string Description {
			get { return "<" + Class.NameOf (GetType ()) + ": 0x" + handle.ToString ("x") + ">"; }
		}

		public override string ToString ()
		{
			return Description;
		}

		public static NSObject FromObject (object obj)
		{
			switch (obj) {
			case null:
				return null;
			case NSObject o:
				return o;
			case string s:
				return new NSString (s);
			case bool b:
				return new NSNumber (b);
			case Enum e:
				return new NSNumber (Convert.ToInt32 (e));
			default:
				// An int or any other number becomes a double NSNumber here, where MonoMac's
				// FromObject keeps an int as an int.
				return new NSNumber (Convert.ToDouble (obj));
			}
		}

		public NSObject Retain ()
		{
			return this;
		}

		/// <summary>
		/// Empty here, and Retain only returns this, so no reference count is kept. In MonoMac,
		/// Release sends release to the native object; here only Dispose drops the handle.
		/// </summary>
		public void Release ()
		{
		}

		public void InvokeOnMainThread (NSAction action)
		{
			MainThread.Invoke (() => action ());
		}

		public void BeginInvokeOnMainThread (NSAction action)
		{
			MainThread.Post (() => action ());
		}

		// performSelector:onThread:withObject:waitUntilDone:
		public void PerformSelector (Selector selector, NSThread onThread, NSObject argument, bool waitUntilDone)
		{
			Action send = () => Runtime.Send (Handle, selector.Handle, argument);
			if (onThread == null || onThread == NSThread.MainThread) {
				if (waitUntilDone)
					MainThread.Invoke (send);
				else
					MainThread.Post (send);
			} else
				onThread.Perform (send, waitUntilDone);
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
			if (handle != IntPtr.Zero) {
				Runtime.Release (handle);
				handle = IntPtr.Zero;
			}
		}
	}

	[Register ("NSCoder", true)]
	public class NSCoder : NSObject {
	}

	[Register ("NSAutoreleasePool", true)]
	public class NSAutoreleasePool : NSObject {
	}
}
