/*
 * Wraps two Objective-C classes registered with the runtime so managed code can use them.
 * WSHPSuiteInfo carries a URL string plus integer width and height, which it reads back by sending
 * selectors cached in static handles. CBSRegCheckerDelegate is a model whose
 * RegCheckResult:message: callback is left for subclasses. Each constructor first sets
 * IsDirectBinding. Every message sent afterwards goes through objc_msgSend on Handle when that
 * flag is true, or through objc_msgSendSuper on SuperHandle when it is false.
 */
using System;
using System.ComponentModel;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
namespace Product.Helper {
	[Register("WSHPSuiteInfo", true)]
	public unsafe class WSHPSuiteInfo : NSObject {
		const string selURL = "URL";
		const string selWidth = "width";
		const string selHeight = "height";
		const string selInitWithDateWidthHeight_ = "initWithDate:width:height:";
		/// <summary>
		/// Selector handles are resolved once, when the type initializes, and every instance shares
		/// them for each send.
		/// </summary>
		static readonly IntPtr selURLHandle = Selector.GetHandle ("URL");
		static readonly IntPtr selWidthHandle = Selector.GetHandle ("width");
		static readonly IntPtr selHeightHandle = Selector.GetHandle ("height");
		static readonly IntPtr selInitWithDateWidthHeight_Handle = Selector.GetHandle ("initWithDate:width:height:");
		/// <summary>
		/// ClassHandle returns this handle, so the runtime allocates and identifies instances as
		/// the registered Objective-C class.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("WSHPSuiteInfo");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export ("init")]
		public WSHPSuiteInfo () : base (NSObjectFlag.Empty)
		{
			// The flag is true only when the runtime type comes from the same assembly as
			// ProductHelper.Messaging. A subclass declared elsewhere gets false, and its init then
			// goes to the superclass implementation through SuperHandle rather than dispatching on
			// the object itself.
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend (Handle, Selector.Init);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.Init);
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public WSHPSuiteInfo (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend_IntPtr (Handle, Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (SuperHandle, Selector.InitWithCoder, coder.Handle);
			}
		}
		/// <summary>
		/// This constructor and the handle-taking one send no init message. They only set the
		/// binding mode that the property getters rely on later.
		/// </summary>
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public WSHPSuiteInfo (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
		}
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public WSHPSuiteInfo (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
		}
		[Export ("initWithDate:width:height:")]
		public WSHPSuiteInfo (string url, int w, int h) : base (NSObjectFlag.Empty)
		{
			// The null check runs before any native allocation, so a null url throws without
			// creating a native string.
			if (url == null)
				throw new ArgumentNullException ("url");
			// The native string is released as soon as the init message returns, and the managed
			// side keeps no reference to it.
			IntPtr url_ptr = NSString.CreateNative (url);
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
			if (IsDirectBinding) {
			    // Width and height go as plain ints alongside the string pointer, and Handle takes
			    // whatever the init returns.
			    Handle = Messaging.IntPtr_objc_msgSend_IntPtr_int_int (Handle, selInitWithDateWidthHeight_Handle, url_ptr, w, h);
			} else {
			    Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr_int_int (SuperHandle, selInitWithDateWidthHeight_Handle, url_ptr, w, h);
			}
			NSString.ReleaseNative (url_ptr);
		}
		public virtual string URL {
			[Export ("URL")]
			get {
				// Each read sends the selector again and converts the returned NSString handle
				// into a new managed string; nothing is cached here.
				return IsDirectBinding ? NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selURLHandle)) : NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selURLHandle));
			}
		}
		public virtual int Width {
			[Export ("width")]
			get {
				return IsDirectBinding ? Messaging.int_objc_msgSend (Handle, selWidthHandle) : Messaging.int_objc_msgSendSuper (SuperHandle, selWidthHandle);
			}
		}
		public virtual int Height {
			[Export ("height")]
			get {
				return IsDirectBinding ? Messaging.int_objc_msgSend (Handle, selHeightHandle) : Messaging.int_objc_msgSendSuper (SuperHandle, selHeightHandle);
			}
		}
	}
}
namespace Product.Helper {
	[Register("CBSRegCheckerDelegate", true)]
	[Model]
	public unsafe class CBSRegCheckerDelegate : NSObject {
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public CBSRegCheckerDelegate () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend (Handle, Selector.Init);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.Init);
			}
		}
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public CBSRegCheckerDelegate (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend_IntPtr (Handle, Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (SuperHandle, Selector.InitWithCoder, coder.Handle);
			}
		}
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public CBSRegCheckerDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
		}
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public CBSRegCheckerDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
		}
		/// <summary>
		/// The base implementation throws, so a subclass that handles this callback has to override
		/// it without calling base.
		/// </summary>
		[Export ("RegCheckResult:message:")]
		public virtual void Message (CBSRegCheckResult result, string message)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}
}
