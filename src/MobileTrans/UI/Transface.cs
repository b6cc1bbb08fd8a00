/*
 * Wraps a native Objective-C object of class "Transface" so managed code can drive its windows,
 * alerts and transfer display by sending it Objective-C messages. Each selector handle is looked
 * up once when the type is first used. Every method picks between two send paths using
 * IsDirectBinding, and converts managed arguments first: enums become ints, strings become
 * temporary native NSStrings, and objects become handles. Object results are wrapped with
 * Runtime.GetNSObject. Delegates and fetched windows are held in private fields until Dispose
 * clears them once the native handle is gone.
 */
using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;

namespace MobileTrans.UI
{
	/// <summary>
	/// The true flag marks this as a wrapper over an existing Objective-C class named "Transface"
	/// rather than a new class defined from managed code.
	/// </summary>
	[Register("Transface", true)]
	public class Transface : NSObject
	{
		const string selSetDelegate_ = "setDelegate:";
		/// <summary>
		/// Each selector handle is resolved from its exact text once, in the static initializer,
		/// and reused on every send. Changing the text sends a different message to the native
		/// object.
		/// </summary>
		static readonly IntPtr selSetDelegate_Handle = Selector.GetHandle ("setDelegate:");

		const string selSetCollectDelegate_ = "setCollectDelegate:";
		static readonly IntPtr selSetCollectDelegate_Handle = Selector.GetHandle ("setCollectDelegate:");

		const string selConnectWindow = "connectWindow";
		static readonly IntPtr selConnectWindowHandle = Selector.GetHandle ("connectWindow");

		const string selTransferWindow = "transferWindow";
		static readonly IntPtr selTransferWindowHandle = Selector.GetHandle ("transferWindow");

		const string selUsbDebugTipWindow = "usbDebugTipWindow";
		static readonly IntPtr selUsbDebugTipWindowHandle = Selector.GetHandle ("usbDebugTipWindow");

		const string selAndroidAuthorizeTipWindow = "androidAuthorizeTipWindow";
		static readonly IntPtr selAndroidAuthorizeTipWindowHandle = Selector.GetHandle ("androidAuthorizeTipWindow");

		const string selAndroidReconnectTipWindow = "androidReconnectTipWindow";
		static readonly IntPtr selAndroidReconnectTipWindowHandle = Selector.GetHandle ("androidReconnectTipWindow");

		const string selFeedbackWindow = "feedbackWindow";
		static readonly IntPtr selFeedbackWindowHandle = Selector.GetHandle ("feedbackWindow");

		const string selTrialLimitWindow = "trialLimitWindow";
		static readonly IntPtr selTrialLimitWindowHandle = Selector.GetHandle ("trialLimitWindow");

		const string selAndroidRecommendationWindow = "androidRecommendationWindow";
		static readonly IntPtr selAndroidRecommendationWindowHandle = Selector.GetHandle ("androidRecommendationWindow");

		const string selIosRecommendationWindow = "iosRecommendationWindow";
		static readonly IntPtr selIosRecommendationWindowHandle = Selector.GetHandle ("iosRecommendationWindow");

		const string selSetTransferEnabled_ = "setTransferEnabled:";
		static readonly IntPtr selSetTransferEnabled_Handle = Selector.GetHandle ("setTransferEnabled:");

		const string selSetFlipEnabled_ = "setFlipEnabled:";
		static readonly IntPtr selSetFlipEnabled_Handle = Selector.GetHandle ("setFlipEnabled:");

		const string selInitializeFeedbackUserEmail_ = "initializeFeedback:userEmail:";
		static readonly IntPtr selInitializeFeedbackUserEmail_Handle = Selector.GetHandle ("initializeFeedback:userEmail:");

		const string selInitializeTrialLimit_ = "initializeTrialLimit:";
		static readonly IntPtr selInitializeTrialLimit_Handle = Selector.GetHandle ("initializeTrialLimit:");

		const string selTrialLimitWindowReturnStatus = "trialLimitWindowReturnStatus";
		static readonly IntPtr selTrialLimitWindowReturnStatusHandle = Selector.GetHandle ("trialLimitWindowReturnStatus");

		const string selShowAboutPanel = "showAboutPanel";
		static readonly IntPtr selShowAboutPanelHandle = Selector.GetHandle ("showAboutPanel");

		const string selHideAboutPanel = "hideAboutPanel";
		static readonly IntPtr selHideAboutPanelHandle = Selector.GetHandle ("hideAboutPanel");

		const string selClearDataAlertWithPhone_ = "clearDataAlert:withPhone:";
		static readonly IntPtr selClearDataAlertWithPhone_Handle = Selector.GetHandle ("clearDataAlert:withPhone:");

		const string selConfirmContentAlertDestinationPhone_ = "confirmContentAlert:destinationPhone:";
		static readonly IntPtr selConfirmContentAlertDestinationPhone_Handle = Selector.GetHandle ("confirmContentAlert:destinationPhone:");

		const string selConnectFailReasonAlert_ = "connectFailReasonAlert:";
		static readonly IntPtr selConnectFailReasonAlert_Handle = Selector.GetHandle ("connectFailReasonAlert:");

		const string selCommonAlert_ = "commonAlert:";
		static readonly IntPtr selCommonAlert_Handle = Selector.GetHandle ("commonAlert:");

		const string selCommonAlertWithString_ = "commonAlert:withString:";
		static readonly IntPtr selCommonAlertWithString_Handle = Selector.GetHandle ("commonAlert:withString:");

		const string selMobileDidChangeName_ = "mobile:didChangeName:";
		static readonly IntPtr selMobileDidChangeName_Handle = Selector.GetHandle ("mobile:didChangeName:");

		const string selMobileDidChangeIcon_ = "mobile:didChangeIcon:";
		static readonly IntPtr selMobileDidChangeIcon_Handle = Selector.GetHandle ("mobile:didChangeIcon:");

		const string selMobileDidChangeState_ = "mobile:didChangeState:";
		static readonly IntPtr selMobileDidChangeState_Handle = Selector.GetHandle ("mobile:didChangeState:");

		const string selMobileDidChangeConnectProgress_ = "mobile:didChangeConnectProgress:";
		static readonly IntPtr selMobileDidChangeConnectProgress_Handle = Selector.GetHandle ("mobile:didChangeConnectProgress:");

		/// <summary>
		/// The selector text is spelled "destionation" here, and the native object receives it
		/// exactly as written; ChangeDestinationClearState sends this handle.
		/// </summary>
		const string selDestionationDidChangeClearState_ = "destionationDidChangeClearState:";
		static readonly IntPtr selDestionationDidChangeClearState_Handle = Selector.GetHandle ("destionationDidChangeClearState:");

		const string selMobileDidChangeConnectCount_ = "mobileDidChangeConnectCount:";
		static readonly IntPtr selMobileDidChangeConnectCount_Handle = Selector.GetHandle ("mobileDidChangeConnectCount:");

		const string selContentDidChangeState_ = "content:didChangeState:";
		static readonly IntPtr selContentDidChangeState_Handle = Selector.GetHandle ("content:didChangeState:");

		const string selContentDidChangeItemCount_ = "content:didChangeItemCount:";
		static readonly IntPtr selContentDidChangeItemCount_Handle = Selector.GetHandle ("content:didChangeItemCount:");

		const string selContentDidChangeEnable_ = "content:didChangeEnable:";
		static readonly IntPtr selContentDidChangeEnable_Handle = Selector.GetHandle ("content:didChangeEnable:");

		const string selContentDidChangeCheckState_ = "content:didChangeCheckState:";
		static readonly IntPtr selContentDidChangeCheckState_Handle = Selector.GetHandle ("content:didChangeCheckState:");

		const string selTransferWillStart = "transferWillStart";
		static readonly IntPtr selTransferWillStartHandle = Selector.GetHandle ("transferWillStart");

		const string selAddTransferGroupForContentItemCount_ = "addTransferGroup:forContent:itemCount:";
		static readonly IntPtr selAddTransferGroupForContentItemCount_Handle = Selector.GetHandle ("addTransferGroup:forContent:itemCount:");

		const string selAddTransferTaskTitleInGroup_ = "addTransferTask:title:inGroup:";
		static readonly IntPtr selAddTransferTaskTitleInGroup_Handle = Selector.GetHandle ("addTransferTask:title:inGroup:");

		const string selTransferDidStart = "transferDidStart";
		static readonly IntPtr selTransferDidStartHandle = Selector.GetHandle ("transferDidStart");

		const string selGroupDidChangeFinishItemCount_ = "group:didChangeFinishItemCount:";
		static readonly IntPtr selGroupDidChangeFinishItemCount_Handle = Selector.GetHandle ("group:didChangeFinishItemCount:");

		const string selGroupDidChangeState_ = "group:didChangeState:";
		static readonly IntPtr selGroupDidChangeState_Handle = Selector.GetHandle ("group:didChangeState:");

		const string selAddGroupFinishItemCount_ = "addGroupFinishItemCount:";
		static readonly IntPtr selAddGroupFinishItemCount_Handle = Selector.GetHandle ("addGroupFinishItemCount:");

		const string selTaskDidChangeState_ = "task:didChangeState:";
		static readonly IntPtr selTaskDidChangeState_Handle = Selector.GetHandle ("task:didChangeState:");

		const string selTaskDidChangeTransferProgress_ = "task:didChangeTransferProgress:";
		static readonly IntPtr selTaskDidChangeTransferProgress_Handle = Selector.GetHandle ("task:didChangeTransferProgress:");

		const string selTaskDidFailWithErrorCode_ = "task:didFailWithErrorCode:";
		static readonly IntPtr selTaskDidFailWithErrorCode_Handle = Selector.GetHandle ("task:didFailWithErrorCode:");

		const string selTaskDidFailWithErrorDescription_ = "task:didFailWithErrorDescription:";
		static readonly IntPtr selTaskDidFailWithErrorDescription_Handle = Selector.GetHandle ("task:didFailWithErrorDescription:");

		const string selTransferProgressDidChanged_ = "transferProgressDidChanged:";
		static readonly IntPtr selTransferProgressDidChanged_Handle = Selector.GetHandle ("transferProgressDidChanged:");

		const string selTransferStateDidChanged_ = "transferStateDidChanged:";
		static readonly IntPtr selTransferStateDidChanged_Handle = Selector.GetHandle ("transferStateDidChanged:");

		const string selRegistVerifyThread = "registVerifyThread";
		static readonly IntPtr selRegistVerifyThreadHandle = Selector.GetHandle ("registVerifyThread");

		/// <summary>
		/// The native class is looked up by name once. ClassHandle reports it so the runtime treats
		/// instances as this Objective-C class.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("Transface");

		public override IntPtr ClassHandle { get { return class_ptr; } }

		/// <summary>
		/// Passing NSObjectFlag.Empty to the base stops the base from creating its own native
		/// object, so that only the init sent below creates and sets Handle.
		/// </summary>
		[Export ("init")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Transface () : base(NSObjectFlag.Empty)
		{
			// A type declared in the assembly recorded as TransfaceBinding.Messaging.this_assembly
			// counts as a direct binding. A managed subclass from another assembly does not, so
			// its sends go through the superclass path. This keeps a call from dispatching back
			// into the subclass's own exported override and recursing.
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (IsDirectBinding) {
				// On the direct path, init is sent to the receiver, and the pointer it returns
				// becomes Handle, because init may return a different object than the one it was
				// sent to.
				Handle = Messaging.IntPtr_objc_msgSend (this.Handle, Selector.Init);
			} else {
				// A subclass sends init through SuperHandle so that the Transface implementation
				// runs rather than an override.
				Handle = Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.Init);
			}
		}

		/// <summary>
		/// Restores an instance from an NSCoder through initWithCoder:, using the same two paths as
		/// the init constructor. coder must be non-null because coder.Handle is read directly.
		/// </summary>
		[Export ("initWithCoder:")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public Transface (NSCoder coder) : base(NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.InitWithCoder, coder.Handle);
			}
		}

		/// <summary>
		/// Used by subclasses to chain construction without sending any init message. Only
		/// IsDirectBinding is set here; Handle is left for the caller to establish.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public Transface (NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps a native object that already exists. No init is sent, and the given pointer
		/// becomes Handle through the base constructor.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public Transface (IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}


		/// <summary>
		/// Holds the last delegate passed to the setter, so the managed delegate object stays
		/// reachable as long as this wrapper is.
		/// </summary>
		object __mt_Delegate_var;
		public virtual TransfaceDelegate Delegate {
			[Export ("setDelegate:")]
			set {
				// A null delegate is rejected before anything is sent, so the native delegate
				// cannot be cleared through this setter.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDelegate_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDelegate_Handle, value.Handle);
				}
				// The reference is stored only after the message has been sent. If the send
				// throws, the previous delegate stays cached.
				__mt_Delegate_var = value; 
			}
		}

		/// <summary>
		/// Works like Delegate but sends setCollectDelegate:. Its own field keeps the collect
		/// delegate reachable, and it also rejects null.
		/// </summary>
		object __mt_CollectDelegate_var;
		public virtual TransfaceDataCollectDelegate CollectDelegate {
			[Export ("setCollectDelegate:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetCollectDelegate_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetCollectDelegate_Handle, value.Handle);
				}
				__mt_CollectDelegate_var = value; 
			}
		}

		/// <summary>
		/// Each window property caches the last wrapper it returned in a field like this one, which
		/// is overwritten on every get and cleared by Dispose.
		/// </summary>
		object __mt_ConnectWindow_var;
		public virtual NSWindow ConnectWindow {
			[Export ("connectWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					// The native call returns a raw pointer, and Runtime.GetNSObject turns it into
					// a managed wrapper. The cast assumes the native method really returns an
					// NSWindow.
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selConnectWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selConnectWindowHandle));
				}
				__mt_ConnectWindow_var = ret; 
				return ret;
			}
		}

		object __mt_TransferWindow_var;
		public virtual NSWindow TransferWindow {
			[Export ("transferWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selTransferWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selTransferWindowHandle));
				}
				__mt_TransferWindow_var = ret; 
				return ret;
			}
		}

		object __mt_USBDebugTipWindow_var;
		public virtual NSWindow USBDebugTipWindow {
			[Export ("usbDebugTipWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selUsbDebugTipWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selUsbDebugTipWindowHandle));
				}
				__mt_USBDebugTipWindow_var = ret; 
				return ret;
			}
		}

		object __mt_AndroidAuthorizeTipWindow_var;
		public virtual NSWindow AndroidAuthorizeTipWindow {
			[Export ("androidAuthorizeTipWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selAndroidAuthorizeTipWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAndroidAuthorizeTipWindowHandle));
				}
				__mt_AndroidAuthorizeTipWindow_var = ret; 
				return ret;
			}
		}

		object __mt_AndroidReconnectTipWindow_var;
		public virtual NSWindow AndroidReconnectTipWindow {
			[Export ("androidReconnectTipWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selAndroidReconnectTipWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAndroidReconnectTipWindowHandle));
				}
				__mt_AndroidReconnectTipWindow_var = ret; 
				return ret;
			}
		}

		object __mt_FeedbackWindow_var;
		public virtual NSWindow FeedbackWindow {
			[Export ("feedbackWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selFeedbackWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selFeedbackWindowHandle));
				}
				__mt_FeedbackWindow_var = ret; 
				return ret;
			}
		}

		object __mt_TrialLimitWindow_var;
		public virtual NSWindow TrialLimitWindow {
			[Export ("trialLimitWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selTrialLimitWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selTrialLimitWindowHandle));
				}
				__mt_TrialLimitWindow_var = ret; 
				return ret;
			}
		}

		object __mt_AndroidRecommendationWindow_var;
		public virtual NSWindow AndroidRecommendationWindow {
			[Export ("androidRecommendationWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selAndroidRecommendationWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAndroidRecommendationWindowHandle));
				}
				__mt_AndroidRecommendationWindow_var = ret; 
				return ret;
			}
		}

		object __mt_iOSRecommendationWindow_var;
		public virtual NSWindow iOSRecommendationWindow {
			[Export ("iosRecommendationWindow")]
			get {
				NSWindow ret;
				if (IsDirectBinding) {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selIosRecommendationWindowHandle));
				} else {
					ret = (NSWindow) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selIosRecommendationWindowHandle));
				}
				__mt_iOSRecommendationWindow_var = ret; 
				return ret;
			}
		}

		/// <summary>
		/// Despite the managed name, this sends setTransferEnabled:, passing the bool unchanged.
		/// Both send paths use the same selector.
		/// </summary>
		[Export ("setTransferEnabled:")]
		public virtual void ChangeStartCopyEnabled (bool bEnabled)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_bool (this.Handle, selSetTransferEnabled_Handle, bEnabled);
			} else {
				Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetTransferEnabled_Handle, bEnabled);
			}
		}

		[Export ("setFlipEnabled:")]
		public virtual void ChangeFlipEnabled (bool bEnabled)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_bool (this.Handle, selSetFlipEnabled_Handle, bEnabled);
			} else {
				Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetFlipEnabled_Handle, bEnabled);
			}
		}

		[Export ("initializeFeedback:userEmail:")]
		public virtual void InitializeFeedback (NSArray productLogPaths, string userEmail)
		{
			// The managed string is copied into a native NSString that must be released after the
			// call. userEmail is not checked for null here, unlike the strings in the alert
			// methods.
			var native_userEmail = NSString.CreateNative (userEmail);
			if (IsDirectBinding) {
				// A null productLogPaths is sent as IntPtr.Zero, which is a nil argument on the
				// native side, so it is allowed here.
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selInitializeFeedbackUserEmail_Handle, productLogPaths == null ? IntPtr.Zero : productLogPaths.Handle, native_userEmail);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selInitializeFeedbackUserEmail_Handle, productLogPaths == null ? IntPtr.Zero : productLogPaths.Handle, native_userEmail);
			}
			// The release happens after the send returns, so the native string stays valid for the
			// whole call.
			NSString.ReleaseNative (native_userEmail);
		}

		/// <summary>
		/// A null contacts array is passed as nil rather than rejected, in the same way as
		/// productLogPaths in InitializeFeedback.
		/// </summary>
		[Export ("initializeTrialLimit:")]
		public virtual void InitializeTrialLimit (NSArray contacts)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selInitializeTrialLimit_Handle, contacts == null ? IntPtr.Zero : contacts.Handle);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selInitializeTrialLimit_Handle, contacts == null ? IntPtr.Zero : contacts.Handle);
			}
		}

		/// <summary>
		/// Returns the raw int from trialLimitWindowReturnStatus without mapping it to any enum.
		/// What each value means is defined by the native class.
		/// </summary>
		[Export ("trialLimitWindowReturnStatus")]
		public virtual int TrialLimitWindowStatusCode ()
		{
			if (IsDirectBinding) {
				return Messaging.int_objc_msgSend (this.Handle, selTrialLimitWindowReturnStatusHandle);
			} else {
				return Messaging.int_objc_msgSendSuper (this.SuperHandle, selTrialLimitWindowReturnStatusHandle);
			}
		}

		/// <summary>
		/// ShowAboutPanel and HideAboutPanel each send a single message with no arguments and no
		/// result.
		/// </summary>
		[Export ("showAboutPanel")]
		public virtual void ShowAboutPanel ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selShowAboutPanelHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selShowAboutPanelHandle);
			}
		}

		[Export ("hideAboutPanel")]
		public virtual void HideAboutPanel ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selHideAboutPanelHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selHideAboutPanelHandle);
			}
		}

		/// <summary>
		/// Both arguments are required and are checked before any native string is created. A null
		/// therefore throws ArgumentNullException without allocating anything.
		/// </summary>
		[Export ("clearDataAlert:withPhone:")]
		public virtual NSAlert ClearDataAlert (NSArray transferContents, string phoneName)
		{
			if (transferContents == null)
				throw new ArgumentNullException ("transferContents");
			if (phoneName == null)
				throw new ArgumentNullException ("phoneName");
			var native_phoneName = NSString.CreateNative (phoneName);
			NSAlert ret;
			if (IsDirectBinding) {
				// The NSAlert is built natively from the array handle and the phone name, and is
				// returned to the caller. This method only constructs the alert and does not run
				// it.
				ret = (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr (this.Handle, selClearDataAlertWithPhone_Handle, transferContents.Handle, native_phoneName));
			} else {
				ret = (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selClearDataAlertWithPhone_Handle, transferContents.Handle, native_phoneName));
			}
			// The native string is released before returning. The alert is wrapped first, so the
			// result does not depend on this temporary string.
			NSString.ReleaseNative (native_phoneName);
			return ret;
		}

		/// <summary>
		/// Works like ClearDataAlert but takes two phone names. Each is checked, converted to its
		/// own native NSString, and released after the send.
		/// </summary>
		[Export ("confirmContentAlert:destinationPhone:")]
		public virtual NSAlert ConfirmContentAlert (string sourcePhoneName, string destinationPhoneName)
		{
			if (sourcePhoneName == null)
				throw new ArgumentNullException ("sourcePhoneName");
			if (destinationPhoneName == null)
				throw new ArgumentNullException ("destinationPhoneName");
			var native_sourcePhoneName = NSString.CreateNative (sourcePhoneName);
			var native_destinationPhoneName = NSString.CreateNative (destinationPhoneName);
			NSAlert ret;
			if (IsDirectBinding) {
				ret = (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr (this.Handle, selConfirmContentAlertDestinationPhone_Handle, native_sourcePhoneName, native_destinationPhoneName));
			} else {
				ret = (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selConfirmContentAlertDestinationPhone_Handle, native_sourcePhoneName, native_destinationPhoneName));
			}
			// The two native strings are released in the order they were created, after the alert
			// has been wrapped.
			NSString.ReleaseNative (native_sourcePhoneName);
			NSString.ReleaseNative (native_destinationPhoneName);
			return ret;
		}

		/// <summary>
		/// The enum is sent as its int value. For example, if nType has underlying value 1, the
		/// native method receives 1. The numbering must therefore match what the native class
		/// expects.
		/// </summary>
		[Export ("connectFailReasonAlert:")]
		public virtual NSAlert ConnectFailReasonAlert (MobileSystemType nType)
		{
			if (IsDirectBinding) {
				return (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend_int (this.Handle, selConnectFailReasonAlert_Handle, (int) nType));
			} else {
				return (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper_int (this.SuperHandle, selConnectFailReasonAlert_Handle, (int) nType));
			}
		}

		/// <summary>
		/// Builds an alert chosen by the int value of nAlertID. CommonAlertWithString sends the
		/// same ID together with extra text.
		/// </summary>
		[Export ("commonAlert:")]
		public virtual NSAlert CommonAlert (TransferAlertID nAlertID)
		{
			if (IsDirectBinding) {
				return (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend_int (this.Handle, selCommonAlert_Handle, (int) nAlertID));
			} else {
				return (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper_int (this.SuperHandle, selCommonAlert_Handle, (int) nAlertID));
			}
		}

		/// <summary>
		/// aString must be non-null. It travels as a temporary native NSString beside the int ID
		/// and is released once the alert has been returned.
		/// </summary>
		[Export ("commonAlert:withString:")]
		public virtual NSAlert CommonAlertWithString (TransferAlertID nAlertID, string aString)
		{
			if (aString == null)
				throw new ArgumentNullException ("aString");
			var native_aString = NSString.CreateNative (aString);
			NSAlert ret;
			if (IsDirectBinding) {
				ret = (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend_int_IntPtr (this.Handle, selCommonAlertWithString_Handle, (int) nAlertID, native_aString));
			} else {
				ret = (NSAlert) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper_int_IntPtr (this.SuperHandle, selCommonAlertWithString_Handle, (int) nAlertID, native_aString));
			}
			NSString.ReleaseNative (native_aString);
			return ret;
		}

		/// <summary>
		/// Updates the name shown for one device, identified by the int value of nMobileID. The
		/// name is required and is released after the send.
		/// </summary>
		[Export ("mobile:didChangeName:")]
		public virtual void ChangeMobileName (MobileIdentifier nMobileID, string strName)
		{
			if (strName == null)
				throw new ArgumentNullException ("strName");
			var native_strName = NSString.CreateNative (strName);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_IntPtr (this.Handle, selMobileDidChangeName_Handle, (int) nMobileID, native_strName);
			} else {
				Messaging.void_objc_msgSendSuper_int_IntPtr (this.SuperHandle, selMobileDidChangeName_Handle, (int) nMobileID, native_strName);
			}
			NSString.ReleaseNative (native_strName);
		}

		/// <summary>
		/// The icon is passed by handle without copying. A null icon throws before the message is
		/// sent.
		/// </summary>
		[Export ("mobile:didChangeIcon:")]
		public virtual void ChangeMobileIcon (MobileIdentifier nMobileID, NSImage icon)
		{
			if (icon == null)
				throw new ArgumentNullException ("icon");
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_IntPtr (this.Handle, selMobileDidChangeIcon_Handle, (int) nMobileID, icon.Handle);
			} else {
				Messaging.void_objc_msgSendSuper_int_IntPtr (this.SuperHandle, selMobileDidChangeIcon_Handle, (int) nMobileID, icon.Handle);
			}
		}

		/// <summary>
		/// Both the device identifier and its state are sent as plain ints, in the order the
		/// selector names them.
		/// </summary>
		[Export ("mobile:didChangeState:")]
		public virtual void ChangeMobileState (MobileIdentifier nMobileID, MobileState nState)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int (this.Handle, selMobileDidChangeState_Handle, (int) nMobileID, (int) nState);
			} else {
				Messaging.void_objc_msgSendSuper_int_int (this.SuperHandle, selMobileDidChangeState_Handle, (int) nMobileID, (int) nState);
			}
		}

		/// <summary>
		/// The progress float is forwarded unchanged. No range is enforced here, so any clamping is
		/// left to the native side.
		/// </summary>
		[Export ("mobile:didChangeConnectProgress:")]
		public virtual void ChangeMobileConnectProgress (MobileIdentifier nMobileID, float fProgress)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_float (this.Handle, selMobileDidChangeConnectProgress_Handle, (int) nMobileID, fProgress);
			} else {
				Messaging.void_objc_msgSendSuper_int_float (this.SuperHandle, selMobileDidChangeConnectProgress_Handle, (int) nMobileID, fProgress);
			}
		}

		/// <summary>
		/// Sends the bool with the "destionation" selector described at its handle.
		/// </summary>
		[Export ("destionationDidChangeClearState:")]
		public virtual void ChangeDestinationClearState (bool bClear)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_bool (this.Handle, selDestionationDidChangeClearState_Handle, bClear);
			} else {
				Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selDestionationDidChangeClearState_Handle, bClear);
			}
		}

		/// <summary>
		/// Sends the connected-device count as a raw int. Zero and negative values are passed
		/// through without checks.
		/// </summary>
		[Export ("mobileDidChangeConnectCount:")]
		public virtual void ChangeMobieConnectCount (int nCount)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int (this.Handle, selMobileDidChangeConnectCount_Handle, nCount);
			} else {
				Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selMobileDidChangeConnectCount_Handle, nCount);
			}
		}

		/// <summary>
		/// Each content-level setter keys its update by the int value of a TransferContent, so the
		/// same content value addresses the same row on every call.
		/// </summary>
		[Export ("content:didChangeState:")]
		public virtual void SetContentState (TransferContent nContent, TransferContentState nState)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int (this.Handle, selContentDidChangeState_Handle, (int) nContent, (int) nState);
			} else {
				Messaging.void_objc_msgSendSuper_int_int (this.SuperHandle, selContentDidChangeState_Handle, (int) nContent, (int) nState);
			}
		}

		/// <summary>
		/// The item count is forwarded as given. Nothing here ties it to the counts later passed to
		/// AddTransferGroup.
		/// </summary>
		[Export ("content:didChangeItemCount:")]
		public virtual void SetContentItemCount (TransferContent nContent, int nItemCount)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int (this.Handle, selContentDidChangeItemCount_Handle, (int) nContent, nItemCount);
			} else {
				Messaging.void_objc_msgSendSuper_int_int (this.SuperHandle, selContentDidChangeItemCount_Handle, (int) nContent, nItemCount);
			}
		}

		/// <summary>
		/// SetContentEnable and SetContentChecked both send an int content key with a bool. Only
		/// the selector differs between them.
		/// </summary>
		[Export ("content:didChangeEnable:")]
		public virtual void SetContentEnable (TransferContent nContent, bool bEnable)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_bool (this.Handle, selContentDidChangeEnable_Handle, (int) nContent, bEnable);
			} else {
				Messaging.void_objc_msgSendSuper_int_bool (this.SuperHandle, selContentDidChangeEnable_Handle, (int) nContent, bEnable);
			}
		}

		[Export ("content:didChangeCheckState:")]
		public virtual void SetContentChecked (TransferContent nContent, bool bChecked)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_bool (this.Handle, selContentDidChangeCheckState_Handle, (int) nContent, bChecked);
			} else {
				Messaging.void_objc_msgSendSuper_int_bool (this.SuperHandle, selContentDidChangeCheckState_Handle, (int) nContent, bChecked);
			}
		}

		/// <summary>
		/// Sends transferWillStart with no arguments. This class keeps no transfer state, so the
		/// order of this call and of TransferDidStart relative to the group and task calls is
		/// entirely up to the caller.
		/// </summary>
		[Export ("transferWillStart")]
		public virtual void TransferWillStart ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selTransferWillStartHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selTransferWillStartHandle);
			}
		}

		/// <summary>
		/// Registers a group under a caller-chosen integer ID. Later calls such as SetGroupState,
		/// SetGroupFinishItemCount and AddTransferTask refer to the group by this same ID. This
		/// wrapper does not check that the IDs are unique.
		/// </summary>
		[Export ("addTransferGroup:forContent:itemCount:")]
		public virtual void AddTransferGroup (int nGroupID, TransferContent nContent, int nSubItemCount)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int_int (this.Handle, selAddTransferGroupForContentItemCount_Handle, nGroupID, (int) nContent, nSubItemCount);
			} else {
				Messaging.void_objc_msgSendSuper_int_int_int (this.SuperHandle, selAddTransferGroupForContentItemCount_Handle, nGroupID, (int) nContent, nSubItemCount);
			}
		}

		/// <summary>
		/// Links a task ID to a group ID and gives it a title. The title is required and is passed
		/// as a temporary native string. The IDs are forwarded exactly as given.
		/// </summary>
		[Export ("addTransferTask:title:inGroup:")]
		public virtual void AddTransferTask (int nTaskID, string title, int nGroupID)
		{
			if (title == null)
				throw new ArgumentNullException ("title");
			var native_title = NSString.CreateNative (title);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_IntPtr_int (this.Handle, selAddTransferTaskTitleInGroup_Handle, nTaskID, native_title, nGroupID);
			} else {
				Messaging.void_objc_msgSendSuper_int_IntPtr_int (this.SuperHandle, selAddTransferTaskTitleInGroup_Handle, nTaskID, native_title, nGroupID);
			}
			NSString.ReleaseNative (native_title);
		}

		/// <summary>
		/// Sends transferDidStart with no arguments, in the same way as TransferWillStart.
		/// </summary>
		[Export ("transferDidStart")]
		public virtual void TransferDidStart ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selTransferDidStartHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selTransferDidStartHandle);
			}
		}

		/// <summary>
		/// Sends an absolute finished count for the group, unlike AddGroupFinishItemCount, which
		/// passes only the group ID.
		/// </summary>
		[Export ("group:didChangeFinishItemCount:")]
		public virtual void SetGroupFinishItemCount (int nGroupID, int nFinishedItemCount)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int (this.Handle, selGroupDidChangeFinishItemCount_Handle, nGroupID, nFinishedItemCount);
			} else {
				Messaging.void_objc_msgSendSuper_int_int (this.SuperHandle, selGroupDidChangeFinishItemCount_Handle, nGroupID, nFinishedItemCount);
			}
		}

		/// <summary>
		/// The group state is sent as its int value alongside the caller's group ID.
		/// </summary>
		[Export ("group:didChangeState:")]
		public virtual void SetGroupState (int nGroupID, TransferGroupState nState)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int (this.Handle, selGroupDidChangeState_Handle, nGroupID, (int) nState);
			} else {
				Messaging.void_objc_msgSendSuper_int_int (this.SuperHandle, selGroupDidChangeState_Handle, nGroupID, (int) nState);
			}
		}

		/// <summary>
		/// Only the group ID is sent. Any change to the count is made by the native method, not
		/// computed here.
		/// </summary>
		[Export ("addGroupFinishItemCount:")]
		public virtual void AddGroupFinishItemCount (int nGroupID)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int (this.Handle, selAddGroupFinishItemCount_Handle, nGroupID);
			} else {
				Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selAddGroupFinishItemCount_Handle, nGroupID);
			}
		}

		/// <summary>
		/// Task updates address a task by the integer ID that was given to AddTransferTask. An ID
		/// that was never added is still sent as is.
		/// </summary>
		[Export ("task:didChangeState:")]
		public virtual void SetTaskState (int nTaskID, TransferTaskState nState)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int (this.Handle, selTaskDidChangeState_Handle, nTaskID, (int) nState);
			} else {
				Messaging.void_objc_msgSendSuper_int_int (this.SuperHandle, selTaskDidChangeState_Handle, nTaskID, (int) nState);
			}
		}

		/// <summary>
		/// The per-task progress float is forwarded without scaling or clamping, in the same way as
		/// ChangeMobileConnectProgress.
		/// </summary>
		[Export ("task:didChangeTransferProgress:")]
		public virtual void SetTaskProgress (int nTaskID, float fProgress)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_float (this.Handle, selTaskDidChangeTransferProgress_Handle, nTaskID, fProgress);
			} else {
				Messaging.void_objc_msgSendSuper_int_float (this.SuperHandle, selTaskDidChangeTransferProgress_Handle, nTaskID, fProgress);
			}
		}

		/// <summary>
		/// Reports a task failure as the int value of a KnowedTaskErrorCode. For failures described
		/// by text, SetTaskFailErrorDescription is used instead.
		/// </summary>
		[Export ("task:didFailWithErrorCode:")]
		public virtual void SetTaskFailErrorCode (int nTaskID, KnowedTaskErrorCode nErrorCode)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_int (this.Handle, selTaskDidFailWithErrorCode_Handle, nTaskID, (int) nErrorCode);
			} else {
				Messaging.void_objc_msgSendSuper_int_int (this.SuperHandle, selTaskDidFailWithErrorCode_Handle, nTaskID, (int) nErrorCode);
			}
		}

		/// <summary>
		/// The description is required. It is converted to a native NSString for the duration of
		/// the send and then released.
		/// </summary>
		[Export ("task:didFailWithErrorDescription:")]
		public virtual void SetTaskFailErrorDescription (int nTaskID, string errorDescription)
		{
			if (errorDescription == null)
				throw new ArgumentNullException ("errorDescription");
			var native_errorDescription = NSString.CreateNative (errorDescription);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_IntPtr (this.Handle, selTaskDidFailWithErrorDescription_Handle, nTaskID, native_errorDescription);
			} else {
				Messaging.void_objc_msgSendSuper_int_IntPtr (this.SuperHandle, selTaskDidFailWithErrorDescription_Handle, nTaskID, native_errorDescription);
			}
			NSString.ReleaseNative (native_errorDescription);
		}

		/// <summary>
		/// Sends the overall transfer progress as a single float, which is separate from the
		/// per-task values sent by SetTaskProgress.
		/// </summary>
		[Export ("transferProgressDidChanged:")]
		public virtual void SetTransferProgress (float fProgress)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_float (this.Handle, selTransferProgressDidChanged_Handle, fProgress);
			} else {
				Messaging.void_objc_msgSendSuper_float (this.SuperHandle, selTransferProgressDidChanged_Handle, fProgress);
			}
		}

		/// <summary>
		/// Sends the overall transfer state as the int value of a TransferState.
		/// </summary>
		[Export ("transferStateDidChanged:")]
		public virtual void SetTranferState (TransferState nState)
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int (this.Handle, selTransferStateDidChanged_Handle, (int) nState);
			} else {
				Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selTransferStateDidChanged_Handle, (int) nState);
			}
		}

		/// <summary>
		/// Wraps the pointer returned by registVerifyThread as an NSThread. The cast assumes that
		/// the native method returns a thread object.
		/// </summary>
		[Export ("registVerifyThread")]
		public virtual NSThread RegistVerifyThread ()
		{
			if (IsDirectBinding) {
				return (NSThread) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selRegistVerifyThreadHandle));
			} else {
				return (NSThread) Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRegistVerifyThreadHandle));
			}
		}

		protected override void Dispose (bool disposing)
		{
			// The base releases the native object first. The handle check that follows then
			// decides whether the cached managed references can be dropped.
			base.Dispose (disposing);
			// The cached references are cleared only once Handle is zero. While a native object is
			// still attached, the delegates and windows stay reachable through these fields.
			if (Handle == IntPtr.Zero) {
				__mt_Delegate_var = null;
				__mt_CollectDelegate_var = null;
				__mt_ConnectWindow_var = null;
				__mt_TransferWindow_var = null;
				__mt_USBDebugTipWindow_var = null;
				__mt_AndroidAuthorizeTipWindow_var = null;
				__mt_AndroidReconnectTipWindow_var = null;
				__mt_FeedbackWindow_var = null;
				__mt_TrialLimitWindow_var = null;
				__mt_AndroidRecommendationWindow_var = null;
				__mt_iOSRecommendationWindow_var = null;
			}
		}

	}
}
