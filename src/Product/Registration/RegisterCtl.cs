/*
 * Wraps a native Objective-C class registered as "RegisterCtl" so managed code can read its
 * properties and call its action methods by sending Objective-C messages to the native object.
 * Each member chooses between two dispatch paths. When IsDirectBinding is true it sends
 * objc_msgSend to Handle. Otherwise it sends objc_msgSendSuper to SuperHandle, so a managed
 * subclass that overrides an exported member and calls base reaches the native implementation
 * instead of looping back into itself. Selector handles are resolved once into static fields and
 * reused on every call. Three object fields keep the last managed wrapper seen for the
 * object-valued properties, and Dispose drops them once the native handle is gone.
 */
using System;
using System.ComponentModel;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using Product.Registration;

namespace Product.Registration
{
	/// <summary>
	/// The second argument marks this type as a wrapper over an existing native class named
	/// "RegisterCtl" rather than a new class defined from managed code.
	/// </summary>
	[Register ("RegisterCtl", true)]
	public class RegisterCtl : NSObject
	{
		/// <summary>
		/// Each string must match the native selector character for character, odd spellings
		/// included, because changing a value sends a different message to the native object.
		/// </summary>
		const string selDelegate = "delegate";
		const string selSetDelegate_ = "setDelegate:";
		const string selFirstWindow = "firstWindow";
		const string selSetFirstWindow_ = "setFirstWindow:";
		const string selSetDesplayLetfTimes_ = "setDesplayLetfTimes:";
		const string selSetDesplayleftDays_ = "setDesplayleftDays:";
		const string selIsRegisting = "isRegisting";
		const string selSupportURL = "supportURL";
		const string selHelpOnlineURL = "helpOnlineURL";
		const string selRegWnd = "regWnd";
		const string selJumpCBS = "jumpCBS";
		const string selRunModalWindow = "runModalWindow";
		const string selShowRegister_ = "showRegister:";
		const string selShowRegisterSheet_ = "showRegisterSheet:";
		const string selShowAbout_ = "showAbout:";
		const string selClickSupportURL_ = "clickSupportURL:";
		const string selClickCustomerServiceURL_ = "clickCustomerServiceURL:";
		const string selClickHomePageURL_ = "clickHomePageURL:";
		const string selClickHelpOnlineURL_ = "clickHelpOnlineURL:";
		const string selClickProductPageURL_ = "clickProductPageURL:";
		const string selClickSurveyURL_ = "clickSurveyURL:";
		const string selClickBuyURL_ = "clickBuyURL:";
		const string selOpenCustom1URL_ = "openCustom1URL:";
		const string selOpenCustom2URL_ = "openCustom2URL:";
		const string selOpenCustom3URL_ = "openCustom3URL:";
		const string selOpenCustom4URL_ = "openCustom4URL:";
		const string selOpenCustom5URL_ = "openCustom5URL:";
		const string selUpdateState = "updateState";

		/// <summary>
		/// Resolved once when the type initializes, so no call pays for a selector lookup by name.
		/// </summary>
		static readonly IntPtr selDelegateHandle = Selector.GetHandle (selDelegate);
		static readonly IntPtr selSetDelegate_Handle = Selector.GetHandle (selSetDelegate_);
		static readonly IntPtr selFirstWindowHandle = Selector.GetHandle (selFirstWindow);
		static readonly IntPtr selSetFirstWindow_Handle = Selector.GetHandle (selSetFirstWindow_);
		static readonly IntPtr selSetDesplayLetfTimes_Handle = Selector.GetHandle (selSetDesplayLetfTimes_);
		static readonly IntPtr selSetDesplayleftDays_Handle = Selector.GetHandle (selSetDesplayleftDays_);
		static readonly IntPtr selIsRegistingHandle = Selector.GetHandle (selIsRegisting);
		static readonly IntPtr selSupportURLHandle = Selector.GetHandle (selSupportURL);
		static readonly IntPtr selHelpOnlineURLHandle = Selector.GetHandle (selHelpOnlineURL);
		static readonly IntPtr selRegWndHandle = Selector.GetHandle (selRegWnd);
		static readonly IntPtr selJumpCBSHandle = Selector.GetHandle (selJumpCBS);
		static readonly IntPtr selRunModalWindowHandle = Selector.GetHandle (selRunModalWindow);
		static readonly IntPtr selShowRegister_Handle = Selector.GetHandle (selShowRegister_);
		static readonly IntPtr selShowRegisterSheet_Handle = Selector.GetHandle (selShowRegisterSheet_);
		static readonly IntPtr selShowAbout_Handle = Selector.GetHandle (selShowAbout_);
		static readonly IntPtr selClickSupportURL_Handle = Selector.GetHandle (selClickSupportURL_);
		static readonly IntPtr selClickCustomerServiceURL_Handle = Selector.GetHandle (selClickCustomerServiceURL_);
		static readonly IntPtr selClickHomePageURL_Handle = Selector.GetHandle (selClickHomePageURL_);
		static readonly IntPtr selClickHelpOnlineURL_Handle = Selector.GetHandle (selClickHelpOnlineURL_);
		static readonly IntPtr selClickProductPageURL_Handle = Selector.GetHandle (selClickProductPageURL_);
		static readonly IntPtr selClickSurveyURL_Handle = Selector.GetHandle (selClickSurveyURL_);
		static readonly IntPtr selClickBuyURL_Handle = Selector.GetHandle (selClickBuyURL_);
		static readonly IntPtr selOpenCustom1URL_Handle = Selector.GetHandle (selOpenCustom1URL_);
		static readonly IntPtr selOpenCustom2URL_Handle = Selector.GetHandle (selOpenCustom2URL_);
		static readonly IntPtr selOpenCustom3URL_Handle = Selector.GetHandle (selOpenCustom3URL_);
		static readonly IntPtr selOpenCustom4URL_Handle = Selector.GetHandle (selOpenCustom4URL_);
		static readonly IntPtr selOpenCustom5URL_Handle = Selector.GetHandle (selOpenCustom5URL_);
		static readonly IntPtr selUpdateStateHandle = Selector.GetHandle (selUpdateState);
		/// <summary>
		/// Looked up by class name and returned from ClassHandle, which ties this managed type to
		/// that native class.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("RegisterCtl");

		/// <summary>
		/// Typed as object and written by the getters and setters below, these fields keep a
		/// managed reference to the wrapper last returned or assigned. The accessors are exported
		/// with Assign semantics, so these references keep those wrappers reachable while this
		/// controller is alive.
		/// </summary>
		object __mt_Delegate_var;
		object __mt_FirstWindow_var;
		object __mt_RegWnd_var;

		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}

		#region Constructors
		// Creates and initializes a new native instance
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public RegisterCtl () : base (NSObjectFlag.Empty)
		{
			// True only when the runtime type lives in the assembly that Messaging records,
			// meaning this class is used directly rather than through a subclass from another
			// assembly. The result of init replaces Handle because an Objective-C initializer may
			// return a different object than the receiver.
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
			if (IsDirectBinding)
				Handle = Messaging.IntPtr_objc_msgSend (Handle, Selector.Init);
			else
				Handle = Messaging.IntPtr_objc_msgSendSuper (SuperHandle, Selector.Init);
		}

		// Called when created directly from a XIB file
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public RegisterCtl (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			// Same dispatch choice as the parameterless constructor, but sends initWithCoder:. A
			// null coder fails with NullReferenceException on coder.Handle before any message is
			// sent.
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
			if (IsDirectBinding)
				Handle = Messaging.IntPtr_objc_msgSend_IntPtr (Handle, Selector.InitWithCoder, coder.Handle);
			else
				Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (SuperHandle, Selector.InitWithCoder, coder.Handle);
		}

		/// <summary>
		/// Sends no init message, so a subclass using this constructor must initialize the native
		/// object itself.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public RegisterCtl (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
		}

		// Called when created from unmanaged code
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public RegisterCtl (IntPtr handle) : base (handle)
		{
			// Adopts an existing native object. No init is sent, because the object behind handle
			// is already initialized.
			IsDirectBinding = GetType ().Assembly == global::Registration.Messaging.this_assembly;
		}
		#endregion

		/// <summary>
		/// The getter asks the native side every time and maps the returned pointer to a managed
		/// wrapper through Runtime.GetNSObject. It also refreshes the cached field with that
		/// result, even when the result is null.
		/// </summary>
		public virtual NSObject Delegate {
			[Export ("delegate", ArgumentSemantic.Assign)]
			get {
				NSObject result;
				if (IsDirectBinding)
					result = Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (Handle, selDelegateHandle));
				else
					result = Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selDelegateHandle));
				__mt_Delegate_var = result;
				return result;
			}
			[Export ("setDelegate:", ArgumentSemantic.Assign)]
			set {
				// A null value throws before any message is sent, so this setter cannot clear the
				// native delegate.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetDelegate_Handle, value.Handle);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetDelegate_Handle, value.Handle);
				__mt_Delegate_var = value;
			}
		}

		/// <summary>
		/// Works like Delegate, but casts the mapped object to NSWindow. Both the getter and the
		/// setter refresh the cached field.
		/// </summary>
		public virtual NSWindow FirstWindow {
			[Export ("firstWindow", ArgumentSemantic.Assign)]
			get {
				NSWindow result;
				if (IsDirectBinding)
					result = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (Handle, selFirstWindowHandle));
				else
					result = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selFirstWindowHandle));
				__mt_FirstWindow_var = result;
				return result;
			}
			[Export ("setFirstWindow:", ArgumentSemantic.Assign)]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_IntPtr (Handle, selSetFirstWindow_Handle, value.Handle);
				else
					Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selSetFirstWindow_Handle, value.Handle);
				__mt_FirstWindow_var = value;
			}
		}

		/// <summary>
		/// Write-only: no getter is bound, so the current native value cannot be read back through
		/// this wrapper.
		/// </summary>
		public virtual bool DesplayLetfTimes {
			[Export ("setDesplayLetfTimes:")]
			set {
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_bool (Handle, selSetDesplayLetfTimes_Handle, value);
				else
					Messaging.void_objc_msgSendSuper_bool (SuperHandle, selSetDesplayLetfTimes_Handle, value);
			}
		}

		public virtual bool DesplayleftDays {
			[Export ("setDesplayleftDays:")]
			set {
				if (IsDirectBinding)
					Messaging.void_objc_msgSend_bool (Handle, selSetDesplayleftDays_Handle, value);
				else
					Messaging.void_objc_msgSendSuper_bool (SuperHandle, selSetDesplayleftDays_Handle, value);
			}
		}

		/// <summary>
		/// Read-only and not cached, so each read sends a fresh message and reflects the current
		/// native state.
		/// </summary>
		public virtual bool IsRegisting {
			[Export ("isRegisting")]
			get {
				if (IsDirectBinding)
					return Messaging.bool_objc_msgSend (Handle, selIsRegistingHandle);
				return Messaging.bool_objc_msgSendSuper (SuperHandle, selIsRegistingHandle);
			}
		}

		/// <summary>
		/// Each read converts the returned NSString into a new managed string. Nothing is cached
		/// between reads.
		/// </summary>
		public virtual string SupportURL {
			[Export ("supportURL")]
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selSupportURLHandle));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selSupportURLHandle));
			}
		}

		public virtual string HelpOnlineURL {
			[Export ("helpOnlineURL")]
			get {
				if (IsDirectBinding)
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, selHelpOnlineURLHandle));
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selHelpOnlineURLHandle));
			}
		}

		/// <summary>
		/// Read-only. Each read re-queries the native side and overwrites the cached field with the
		/// wrapper it gets back.
		/// </summary>
		public virtual NSWindow RegWnd {
			[Export ("regWnd")]
			get {
				NSWindow result;
				if (IsDirectBinding)
					result = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (Handle, selRegWndHandle));
				else
					result = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selRegWndHandle));
				__mt_RegWnd_var = result;
				return result;
			}
		}

		/// <summary>
		/// Like RunModalWindow and UpdateState, this forwards a message with no arguments through
		/// SendNoArgs and returns nothing.
		/// </summary>
		[Export ("jumpCBS")]
		public virtual void JumpCBS ()
		{
			SendNoArgs (selJumpCBSHandle);
		}

		[Export ("runModalWindow")]
		public virtual void RunModalWindow ()
		{
			SendNoArgs (selRunModalWindowHandle);
		}

		/// <summary>
		/// This and the other sender-taking actions below forward through SendWithSender, so each
		/// one throws ArgumentNullException for a null sender.
		/// </summary>
		[Export ("showRegister:")]
		public virtual void ShowRegister (NSObject sender)
		{
			SendWithSender (selShowRegister_Handle, sender);
		}

		[Export ("showRegisterSheet:")]
		public virtual void ShowRegisterSheet (NSObject sender)
		{
			SendWithSender (selShowRegisterSheet_Handle, sender);
		}

		[Export ("showAbout:")]
		public virtual void ShowAbout (NSObject sender)
		{
			SendWithSender (selShowAbout_Handle, sender);
		}

		[Export ("clickSupportURL:")]
		public virtual void ClickSupportURL (NSObject sender)
		{
			SendWithSender (selClickSupportURL_Handle, sender);
		}

		[Export ("clickCustomerServiceURL:")]
		public virtual void ClickCustomerServiceURL (NSObject sender)
		{
			SendWithSender (selClickCustomerServiceURL_Handle, sender);
		}

		[Export ("clickHomePageURL:")]
		public virtual void ClickHomePageURL (NSObject sender)
		{
			SendWithSender (selClickHomePageURL_Handle, sender);
		}

		[Export ("clickHelpOnlineURL:")]
		public virtual void ClickHelpOnlineURL (NSObject sender)
		{
			SendWithSender (selClickHelpOnlineURL_Handle, sender);
		}

		[Export ("clickProductPageURL:")]
		public virtual void ClickProductPageURL (NSObject sender)
		{
			SendWithSender (selClickProductPageURL_Handle, sender);
		}

		[Export ("clickSurveyURL:")]
		public virtual void ClickSurveyURL (NSObject sender)
		{
			SendWithSender (selClickSurveyURL_Handle, sender);
		}

		[Export ("clickBuyURL:")]
		public virtual void ClickBuyURL (NSObject sender)
		{
			SendWithSender (selClickBuyURL_Handle, sender);
		}

		[Export ("openCustom1URL:")]
		public virtual void OpenCustom1URL (NSObject sender)
		{
			SendWithSender (selOpenCustom1URL_Handle, sender);
		}

		[Export ("openCustom2URL:")]
		public virtual void OpenCustom2URL (NSObject sender)
		{
			SendWithSender (selOpenCustom2URL_Handle, sender);
		}

		[Export ("openCustom3URL:")]
		public virtual void OpenCustom3URL (NSObject sender)
		{
			SendWithSender (selOpenCustom3URL_Handle, sender);
		}

		[Export ("openCustom4URL:")]
		public virtual void OpenCustom4URL (NSObject sender)
		{
			SendWithSender (selOpenCustom4URL_Handle, sender);
		}

		[Export ("openCustom5URL:")]
		public virtual void OpenCustom5URL (NSObject sender)
		{
			SendWithSender (selOpenCustom5URL_Handle, sender);
		}

		[Export ("updateState")]
		public virtual void UpdateState ()
		{
			SendNoArgs (selUpdateStateHandle);
		}

		/// <summary>
		/// Takes only the selector, so a single dispatch rule covers every argument-free action.
		/// </summary>
		void SendNoArgs (IntPtr selector)
		{
			if (IsDirectBinding)
				Messaging.void_objc_msgSend (Handle, selector);
			else
				Messaging.void_objc_msgSendSuper (SuperHandle, selector);
		}

		/// <summary>
		/// Takes both the selector and the sender, and passes only sender.Handle across to the
		/// native side.
		/// </summary>
		void SendWithSender (IntPtr selector, NSObject sender)
		{
			// Checked before dispatch, so a null sender never reaches the native method.
			if (sender == null)
				throw new ArgumentNullException ("sender");
			if (IsDirectBinding)
				Messaging.void_objc_msgSend_IntPtr (Handle, selector, sender.Handle);
			else
				Messaging.void_objc_msgSendSuper_IntPtr (SuperHandle, selector, sender.Handle);
		}

		/// <summary>
		/// The base class runs first so the native release has happened before the caches are
		/// examined.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			// The cached wrappers are cleared only when the native handle is now zero. If the
			// handle is still set, the references are left in place.
			if (Handle == IntPtr.Zero) {
				__mt_Delegate_var = null;
				__mt_FirstWindow_var = null;
				__mt_RegWnd_var = null;
			}
		}
	}
}
