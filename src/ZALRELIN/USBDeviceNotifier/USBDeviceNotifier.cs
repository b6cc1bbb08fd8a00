/*
 * Binds a native Objective-C USBNotifier class to managed code by sending its selectors through
 * the Objective-C runtime. Selector and class handles are looked up once in static fields. Each
 * constructor sets IsDirectBinding, and every later call uses it to message either the object's
 * own handle or its superclass handle. Managed connect and disconnect callbacks are wrapped in
 * trampolines that turn the native dictionary pointer into an NSDictionary. Those trampolines are
 * handed to the native object as C function pointers, and StartListen and StopListen are forwarded
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;

namespace ZALRELIN.USBDeviceNotifier {
	// @interface USBNotifier : NSObject
	[Register ("USBNotifier", true)]
	public class USBNotifier : NSObject
	{
		/// <summary>
		/// These selector handles are resolved once, when the type loads, and every message send
		/// below reuses them.
		/// </summary>
		static readonly IntPtr selStartListenHandle = Selector.GetHandle ("startListen");
		static readonly IntPtr selStopListenHandle = Selector.GetHandle ("stopListen");
		static readonly IntPtr selSetUSBNotifierConnectCallback_Handle = Selector.GetHandle ("setUSBNotifierConnectCallback:");
		static readonly IntPtr selSetUSBNotifierDisConnectCallback_Handle = Selector.GetHandle ("setUSBNotifierDisConnectCallback:");
		/// <summary>
		/// The class handle of the registered Objective-C class, returned by ClassHandle.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("USBNotifier");
		
		public override IntPtr ClassHandle { get { return class_ptr; } }
		
		const string selStartListen = "startListen";
		
		const string selStopListen = "stopListen";
		
		const string selSetUSBNotifierConnectCallback_ = "setUSBNotifierConnectCallback:";

		const string selSetUSBNotifierDisConnectCallback_ = "setUSBNotifierDisConnectCallback:";

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export ("init")]
		public USBNotifier ()
			: base (NSObjectFlag.Empty)
		{
			// This is true only when the runtime type is declared in the same assembly as
			// Messaging. A subclass from another assembly sends to SuperHandle instead, so the
			// native implementation is reached rather than the subclass's override.
			IsDirectBinding = GetType ().Assembly == USBBindNotifier.Messaging.this_assembly;
			if (IsDirectBinding) {
				// Handle is replaced with whatever init returns, because the initialised object
				// can differ from the allocated one.
				this.Handle = Messaging.IntPtr_objc_msgSend (this.Handle, Selector.Init);
			} else {
				this.Handle = Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.Init);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public USBNotifier (NSCoder coder)
			: base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == USBBindNotifier.Messaging.this_assembly;
			if (IsDirectBinding) {
				this.Handle = Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.InitWithCoder, coder.Handle);
			} else {
				this.Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.InitWithCoder, coder.Handle);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public USBNotifier (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == USBBindNotifier.Messaging.this_assembly;
		}

		/// <summary>
		/// These two constructors skip init and only record the binding mode. The IntPtr
		/// constructor wraps an existing native object.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public USBNotifier (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == USBBindNotifier.Messaging.this_assembly;
		}

		[Export ("startListen")]
		public virtual bool StartListen ()
		{
			if (IsDirectBinding) {
				return Messaging.bool_objc_msgSend (this.Handle, selStartListenHandle);
			} else {
				return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selStartListenHandle);
			}
		}

		[Export ("stopListen")]
		public virtual void StopListen ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStopListenHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStopListenHandle);
			}
		}

		/// <summary>
		/// The native notifier calls a C function with the device's dictionary. The trampolines are
		/// kept in fields so they stay alive while the notifier holds their pointers.
		/// </summary>
		delegate void USBInfoTrampoline (IntPtr usbInfo);
		/// <summary>
		/// Each setter overwrites its field, so only the latest trampoline for each event stays
		/// referenced.
		/// </summary>
		USBInfoTrampoline __mt_ConnectCallback_var;
		USBInfoTrampoline __mt_DisConnectCallback_var;

		[Export ("setUSBNotifierConnectCallback:")]
		public virtual void SetUSBNotifierConnectCallback (USBNotifierConnectCallback callback)
		{
			// A null callback throws before any message is sent, so the native callback already
			// set stays unchanged.
			if (callback == null)
				throw new ArgumentNullException ("callback");
			// Runtime.GetNSObject wraps the native pointer, and the cast to NSDictionary fails if
			// the native side passes another object type.
			__mt_ConnectCallback_var = usbInfo => callback ((NSDictionary) Runtime.GetNSObject (usbInfo));
			SetCallback (selSetUSBNotifierConnectCallback_Handle, __mt_ConnectCallback_var);
		}

		[Export ("setUSBNotifierDisConnectCallback:")]
		public virtual void SetUSBNotifierDisConnectCallback (USBNotifierDisConnectCallback callback)
		{
			if (callback == null)
				throw new ArgumentNullException ("callback");
			__mt_DisConnectCallback_var = usbInfo => callback ((NSDictionary) Runtime.GetNSObject (usbInfo));
			SetCallback (selSetUSBNotifierDisConnectCallback_Handle, __mt_DisConnectCallback_var);
		}

		void SetCallback (IntPtr selector, USBInfoTrampoline trampoline)
		{
			// This pointer stays callable only while the delegate is reachable, which the field
			// assignment in each setter provides.
			IntPtr function = Marshal.GetFunctionPointerForDelegate (trampoline);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selector, function);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selector, function);
			}
		}
	}

	/// <summary>
	/// Each callback receives the device-info dictionary that the native notifier passes to its
	/// trampoline.
	/// </summary>
	public delegate void USBNotifierConnectCallback(NSDictionary usbInfo);
	public delegate void USBNotifierDisConnectCallback(NSDictionary usbInfo);
}
