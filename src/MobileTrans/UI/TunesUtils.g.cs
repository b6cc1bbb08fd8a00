using System;
using MonoMac.CoreAnimation;
using MonoMac.CoreGraphics;
using MonoMac.CoreImage;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;
namespace MobileTrans.UI
{
	[global::MonoMac.Foundation.RegisterAttribute("TunesUtils", true)]
	public class TunesUtils : NSObject
	{
		const string selIsiTunesAutoSyncOpened = "isiTunesAutoSyncOpened";
		
		const string selCloseiTunesAutoSync = "closeiTunesAutoSync";
		
		const string selOpeniTunesAutoSync = "openiTunesAutoSync";
		
		static readonly global::System.IntPtr selIsiTunesAutoSyncOpenedHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("isiTunesAutoSyncOpened");
		
		static readonly global::System.IntPtr selCloseiTunesAutoSyncHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("closeiTunesAutoSync");
		
		static readonly global::System.IntPtr selOpeniTunesAutoSyncHandle = global::MonoMac.ObjCRuntime.Selector.GetHandle ("openiTunesAutoSync");
		
		static readonly global::System.IntPtr class_ptr = global::MonoMac.ObjCRuntime.Class.GetHandle ("TunesUtils");
		
		public override global::System.IntPtr ClassHandle { get { return class_ptr; } }
		
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::MonoMac.Foundation.ExportAttribute ("init")]
		public TunesUtils () : base (global::MonoMac.Foundation.NSObjectFlag.Empty)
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
		public TunesUtils (NSCoder coder) : base (global::MonoMac.Foundation.NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = global::MonoMac.ObjCRuntime.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, global::MonoMac.ObjCRuntime.Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = global::MonoMac.ObjCRuntime.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, global::MonoMac.ObjCRuntime.Selector.InitWithCoder, coder.Handle);
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public TunesUtils (global::MonoMac.Foundation.NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public TunesUtils (global::System.IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("isiTunesAutoSyncOpened")]
		public static bool IsiTunesAutoSyncOpened ()
		{
			return global::MonoMac.ObjCRuntime.Messaging.bool_objc_msgSend (class_ptr, selIsiTunesAutoSyncOpenedHandle);
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("closeiTunesAutoSync")]
		public static void CloseiTunesAutoSync ()
		{
			global::MonoMac.ObjCRuntime.Messaging.void_objc_msgSend (class_ptr, selCloseiTunesAutoSyncHandle);
		}
		
		[global::MonoMac.Foundation.ExportAttribute ("openiTunesAutoSync")]
		public static void OpeniTunesAutoSync ()
		{
			global::MonoMac.ObjCRuntime.Messaging.void_objc_msgSend (class_ptr, selOpeniTunesAutoSyncHandle);
		}
	}
}
