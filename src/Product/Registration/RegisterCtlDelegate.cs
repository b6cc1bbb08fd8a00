/*
 * Declares a Cocoa protocol model that a subclass implements to answer registration queries:
 * submitting an email and serial, reporting whether it is registered, the stored email and serial,
 * and the remaining count and days. Each constructor records whether the instance's type lives in
 * the same assembly as Registration.Messaging. The init constructors then send their selector
 * directly for such types and through the superclass otherwise. Every exported method throws, so a
 * subclass must override each one it answers, without calling base.
 */
using System;
using System.ComponentModel;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Product.Registration
{
	[Protocol]
	[Model]
	[Register("RegisterCtlDelegate", true)]
	public class RegisterCtlDelegate : NSObject
	{
		[Export("init")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public RegisterCtlDelegate () : base (NSObjectFlag.Empty)
		{
			// The flag is true only when GetType() is declared in the same assembly as
			// Registration.Messaging, so a subclass defined elsewhere takes the msgSendSuper path.
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend (Handle, Selector.Init);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.Init);
			}
		}
	
		/// <summary>
		/// This makes the same direct-or-super choice as the parameterless constructor, passing the
		/// coder's native handle as the selector argument.
		/// </summary>
		[Export("initWithCoder:")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public RegisterCtlDelegate (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend_IntPtr (Handle, Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (SuperHandle, Selector.InitWithCoder, coder.Handle);
			}
		}
	
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public RegisterCtlDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
		}
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public RegisterCtlDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
		}
					
		[Export("registerEmail:sn:")]
		public virtual bool Sn (string email, string sn)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
					
		[Export("isRegistered")]
		public virtual bool IsRegistered ()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
					
		[Export("regEmail")]
		public virtual string RegEmail ()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
				
		[Export("regSN")]
		public virtual string RegSN ()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
					
		[Export("remainCount")]
		public virtual int RemainCount ()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
					
		[Export("remainDays")]
		public virtual int RemainDays ()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
	}
}
