using System;
using MonoMac.CoreAnimation;
using MonoMac.CoreGraphics;
using MonoMac.CoreImage;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;
namespace MobileTrans.UI
{
	[global::MonoMac.Foundation.RegisterAttribute("TransUtils", true)]
	public class TransUtils : NSObject
	{
		const string selRunOneInstance = "runOneInstance";
		
		const string selAutoSaveUpdateReserve = "autoSaveUpdateReserve";
		
		const string selWarnRegistrationExitApplication_ = "warnRegistration:exitApplication:";
		
		const string selOsVersionMajor = "osVersionMajor";
		
		const string selOsVersionMinor = "osVersionMinor";
		
		const string selOsVersionBugFix = "osVersionBugFix";
		
		static readonly global::System.IntPtr selRunOneInstanceHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("runOneInstance");
		
		static readonly global::System.IntPtr selAutoSaveUpdateReserveHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("autoSaveUpdateReserve");
		
		static readonly global::System.IntPtr selWarnRegistrationExitApplication_Handle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("warnRegistration:exitApplication:");
		
		static readonly global::System.IntPtr selOsVersionMajorHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("osVersionMajor");
		
		static readonly global::System.IntPtr selOsVersionMinorHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("osVersionMinor");
		
		static readonly global::System.IntPtr selOsVersionBugFixHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("osVersionBugFix");
		
		static readonly global::System.IntPtr class_ptr = global::MonoMac.ObjCRuntime.Class.GetHandle ("TransUtils");
		
		public override global::System.IntPtr ClassHandle { get { return class_ptr; } }
		
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::MonoMac.Foundation.ExportAttribute ("init")]
		public TransUtils () : base (global::MonoMac.Foundation.NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = global::MonoMac.ObjCRuntime.Messaging.IntPtr_objc_msgSend (this.Handle, global::MonoMac.ObjCRuntime.Selector.Init);
			} else {
				Handle = global::MonoMac.ObjCRuntime.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, global::MonoMac.ObjCRuntime.Selector.Init);
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::MonoMac.Foundation.ExportAttribute ("initWithCoder:")]
		public TransUtils (NSCoder coder) : base (global::MonoMac.Foundation.NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = global::MonoMac.ObjCRuntime.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, global::MonoMac.ObjCRuntime.Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = global::MonoMac.ObjCRuntime.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, global::MonoMac.ObjCRuntime.Selector.InitWithCoder, coder.Handle);
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public TransUtils (global::MonoMac.Foundation.NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public TransUtils (global::System.IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("runOneInstance")]
		public static void RunOneInstance ()
		{
			global::MonoMac.ObjCRuntime.Messaging.void_objc_msgSend (class_ptr, selRunOneInstanceHandle);
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("autoSaveUpdateReserve")]
		public static bool AutoSaveUpdateReserve ()
		{
			return global::MonoMac.ObjCRuntime.Messaging.bool_objc_msgSend (class_ptr, selAutoSaveUpdateReserveHandle);
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("warnRegistration:exitApplication:")]
		public static void WarnRegistration (string message, bool bExitApplication)
		{
			if (message == null)
				throw new ArgumentNullException ("message");
			global::System.IntPtr arg0 = NSString.CreateNative (message);
			global::MonoMac.ObjCRuntime.Messaging.void_objc_msgSend_IntPtr_bool (class_ptr, selWarnRegistrationExitApplication_Handle, arg0, bExitApplication);
			NSString.ReleaseNative (arg0);
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("osVersionMajor")]
		public static int MacOSXVersionMajor ()
		{
			return global::MonoMac.ObjCRuntime.Messaging.int_objc_msgSend (class_ptr, selOsVersionMajorHandle);
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("osVersionMinor")]
		public static int MacOSXVersionMinor ()
		{
			return global::MonoMac.ObjCRuntime.Messaging.int_objc_msgSend (class_ptr, selOsVersionMinorHandle);
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("osVersionBugFix")]
		public static int MacOSXVersionBugFix ()
		{
			return global::MonoMac.ObjCRuntime.Messaging.int_objc_msgSend (class_ptr, selOsVersionBugFixHandle);
		}
	}
}
