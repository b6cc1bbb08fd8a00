/*
 * Exposes a native Objective-C class, IMRegisterMgr, to managed code as an NSObject subclass; each
 * exported method sends one Objective-C message and converts its arguments and result. Every
 * constructor sets IsDirectBinding, and each method uses it to choose its dispatch path. A direct
 * objc_msgSend on Handle is used for this type itself, and objc_msgSendSuper on SuperHandle is
 * used when the runtime type comes from another assembly. Managed strings become temporary native
 * NSStrings that are released once the message returns, while NSObject arguments pass their
 * existing handles. All state lives on the native object, and the wrapper keeps only its handle
 * and cached selector and class handles.
 */
using System;
using System.ComponentModel;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace Product.Registration.Manager {
	/// <summary>
	/// The second argument marks this type as a wrapper over an Objective-C class that already
	/// exists natively, so the registrar binds to that class instead of creating a new one.
	/// </summary>
	[Register("IMRegisterMgr", true)]
	public class IMRegisterMgr : NSObject {
		#region Constructors

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public IMRegisterMgr () : base (NSObjectFlag.Empty)
		{
			// IsDirectBinding is true only when the runtime type comes from the assembly that
			// holds RegisterMgr.Messaging. For a subclass from another assembly, messages go to
			// the superclass implementation, so a managed override exported under the same
			// selector is not re-entered. The returned pointer replaces Handle because an
			// Objective-C init may return a different object than its receiver.
			IsDirectBinding = GetType ().Assembly == RegisterMgr.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend (this.Handle, Selector.Init);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.Init);
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public IMRegisterMgr (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			// This uses the same dispatch choice as the parameterless constructor. The coder's
			// handle is read directly, so coder must not be null, and it is passed through for the
			// native class to decode its state.
			IsDirectBinding = GetType ().Assembly == RegisterMgr.Messaging.this_assembly;
			if (IsDirectBinding) {
				Handle = Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.InitWithCoder, coder.Handle);
			}
		}
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public IMRegisterMgr (NSObjectFlag t) : base (t)
		{
			// Only the dispatch flag is set and no init message is sent, so native initialization
			// is left to whoever uses this constructor.
			IsDirectBinding = GetType ().Assembly == RegisterMgr.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public IMRegisterMgr (IntPtr handle) : base (handle)
		{
			// Wraps an existing native instance identified by handle; only the dispatch flag is
			// set and no init is sent.
			IsDirectBinding = GetType ().Assembly == RegisterMgr.Messaging.this_assembly;

		}
		#endregion

		#region Methods

		
		const string selLoadKeyPid_ = "loadKey:pid:";
		/// <summary>
		/// Selector handles are looked up once when the type is initialized and are then reused by
		/// every call, so no method does a selector lookup per call.
		/// </summary>
		private static readonly IntPtr selLoadKeyPid_Handle = Selector.GetHandle ("loadKey:pid:");

		[Export ("loadKey:pid:")]
		public virtual bool LoadKey (string key, string pid) {
			// Both arguments are checked before any native string is created, so a null argument
			// throws without allocating anything.
			if (key == null)
				throw new ArgumentNullException ("key");
			if (pid == null)
				throw new ArgumentNullException ("pid");
			// CreateNative yields temporary native strings that this method owns. They are
			// released only after the message returns, since the native method reads them during
			// the call.
			IntPtr nskey = NSString.CreateNative (key);
			IntPtr nspid = NSString.CreateNative (pid);
			bool retval;
			if (IsDirectBinding) {
				retval = Messaging.bool_objc_msgSend_IntPtr_IntPtr (Handle, selLoadKeyPid_Handle, nskey, nspid);
			} else {
				retval = Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr (SuperHandle, selLoadKeyPid_Handle, nskey, nspid);
			}
			NSString.ReleaseNative (nskey);
			NSString.ReleaseNative (nspid);
			return retval;
		}
		
		const string selVerifySNSn_ = "verifySN:sn:";
		private static readonly IntPtr selVerifySNSn_Handle = Selector.GetHandle ("verifySN:sn:");

		/// <summary>
		/// Uses the same marshaling as LoadKey: two temporary NSStrings, one boolean result from
		/// the native method, and both strings released after the call.
		/// </summary>
		[Export ("verifySN:sn:")]
		public virtual bool VerifySN (string email, string sn) {
			if (email == null)
				throw new ArgumentNullException ("email");
			if (sn == null)
				throw new ArgumentNullException ("sn");
			IntPtr nsemail = NSString.CreateNative (email);
			IntPtr nssn = NSString.CreateNative (sn);
			bool retval;
			if (IsDirectBinding) {
				retval = Messaging.bool_objc_msgSend_IntPtr_IntPtr (Handle, selVerifySNSn_Handle, nsemail, nssn);
			} else {
				retval = Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr (SuperHandle, selVerifySNSn_Handle, nsemail, nssn);
			}
			NSString.ReleaseNative (nsemail);
			NSString.ReleaseNative (nssn);
			return retval;
		}

		const string selRegEmail = "regEmail";
		private static readonly IntPtr selRegEmailHandle = Selector.GetHandle ("regEmail");

		[Export ("regEmail")]
		public virtual string RegEmail () {
			if (IsDirectBinding) {
				// The returned native NSString is converted to a managed string; nothing is
				// released here because this method did not create it.
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, selRegEmailHandle));
			} else {
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRegEmailHandle));
			}
		}

		const string selRegSN = "regSN";
		private static readonly IntPtr selRegSNHandle = Selector.GetHandle ("regSN");

		[Export ("regSN")]
		public virtual string RegSN () {
			if (IsDirectBinding) {
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, selRegSNHandle));
			} else {
				return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRegSNHandle));
			}
		}
		
		const string selRegisterEmailSn_ = "registerEmail:sn:";
		private static readonly IntPtr selRegisterEmailSn_Handle = Selector.GetHandle ("registerEmail:sn:");

		/// <summary>
		/// Argument order follows the selector: email fills registerEmail: and sn fills sn:.
		/// </summary>
		[Export ("registerEmail:sn:")]
		public virtual bool RegisterEmail (string email, string sn) {
			if (email == null)
				throw new ArgumentNullException ("email");
			if (sn == null)
				throw new ArgumentNullException ("sn");
			IntPtr nsemail = NSString.CreateNative (email);
			IntPtr nssn = NSString.CreateNative (sn);
			bool retval;
			if (IsDirectBinding) {
				retval = Messaging.bool_objc_msgSend_IntPtr_IntPtr (Handle, selRegisterEmailSn_Handle, nsemail, nssn);
			} else {
				retval = Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr (SuperHandle, selRegisterEmailSn_Handle, nsemail, nssn);
			}
			NSString.ReleaseNative (nsemail);
			NSString.ReleaseNative (nssn);
			return retval;
		}

		const string selIsRegistered = "isRegistered";
		private static readonly IntPtr selIsRegisteredHandle = Selector.GetHandle ("isRegistered");

		/// <summary>
		/// No arguments need converting, so on either dispatch path the boolean comes straight from
		/// the native method.
		/// </summary>
		[Export ("isRegistered")]
		public virtual bool IsRegistered () {
			if (IsDirectBinding) {
				return Messaging.bool_objc_msgSend (this.Handle, selIsRegisteredHandle);
			} else {
				return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsRegisteredHandle);
			}
		}

		const string selRemainDays = "remainDays";
		private static readonly IntPtr selRemainDaysHandle = Selector.GetHandle ("remainDays");

		/// <summary>
		/// The int result is returned unchanged; its range and meaning are decided on the native
		/// side.
		/// </summary>
		[Export ("remainDays")]
		public virtual int RemainDays () {
			if (IsDirectBinding) {
				return Messaging.int_objc_msgSend (this.Handle, selRemainDaysHandle);
			} else {
				return Messaging.int_objc_msgSendSuper (this.SuperHandle, selRemainDaysHandle);
			}
		}
		
		const string selInitLimitCoutForKey_ = "initLimitCout:forKey:";
		private static readonly IntPtr selInitLimitCoutForKey_Handle = Selector.GetHandle ("initLimitCout:forKey:");

		/// <summary>
		/// count is passed as a plain int next to the key's temporary NSString, so only the string
		/// needs releasing afterward.
		/// </summary>
		[Export ("initLimitCout:forKey:")]
		public virtual void InitLimitCout (int count, string key) {
			if (key == null)
				throw new ArgumentNullException ("key");
			IntPtr nskey = NSString.CreateNative (key);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int_IntPtr (this.Handle, selInitLimitCoutForKey_Handle, count, nskey);
			} else {
				Messaging.void_objc_msgSendSuper_int_IntPtr (this.SuperHandle, selInitLimitCoutForKey_Handle, count, nskey);
			}
			NSString.ReleaseNative (nskey);
		}
		
		const string selIncreaseUsedCountForKey_ = "increaseUsedCountForKey:";
		private static readonly IntPtr selIncreaseUsedCountForKey_Handle = Selector.GetHandle ("increaseUsedCountForKey:");

		/// <summary>
		/// Like InitLimitCout, the key is sent as a temporary NSString that is released once the
		/// message returns.
		/// </summary>
		[Export ("increaseUsedCountForKey:")]
		public virtual void IncreaseUsedCountForKey (string key) {
			if (key == null)
				throw new ArgumentNullException ("key");
			IntPtr nskey = NSString.CreateNative (key);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selIncreaseUsedCountForKey_Handle, nskey);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selIncreaseUsedCountForKey_Handle, nskey);
			}
			NSString.ReleaseNative (nskey);
		}

		const string selRemainCountForKey_ = "remainCountForKey:";
		private static readonly IntPtr selRemainCountForKey_Handle = Selector.GetHandle ("remainCountForKey:");

		/// <summary>
		/// The key is marshaled as in the two methods above, and its native copy is released before
		/// the int result is returned.
		/// </summary>
		[Export ("remainCountForKey:")]
		public virtual int RemainCountForKey (string key) {
			if (key == null)
				throw new ArgumentNullException ("key");
			IntPtr nskey = NSString.CreateNative (key);
			int retval;
			if (IsDirectBinding) {
				retval = Messaging.int_objc_msgSend_IntPtr (this.Handle, selRemainCountForKey_Handle, nskey);
			} else {
				retval = Messaging.int_objc_msgSendSuper_IntPtr (this.SuperHandle, selRemainCountForKey_Handle, nskey);
			}
			NSString.ReleaseNative (nskey);
			return retval;
		}

		const string selSetOutDays_ = "SetOutDays:";
		private static readonly IntPtr selSetOutDays_Handle = Selector.GetHandle ("SetOutDays:");

		/// <summary>
		/// The selector starts with an uppercase letter, so the exported name must keep that exact
		/// case to match the native method.
		/// </summary>
		[Export ("SetOutDays:")]
		public virtual void SetOutDays (int nOutdays) {
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_int (this.Handle, selSetOutDays_Handle, nOutdays);
			} else {
				Messaging.void_objc_msgSendSuper_int (this.SuperHandle, selSetOutDays_Handle, nOutdays);
			}
		}

		const string selSetLimitDatetime_ = "SetLimitDatetime:";
		private static readonly IntPtr selSetLimitDatetime_Handle = Selector.GetHandle ("SetLimitDatetime:");

		/// <summary>
		/// lastDate is sent as its existing handle, so no temporary object is created or released.
		/// </summary>
		[Export ("SetLimitDatetime:")]
		public virtual void SetLimitDatetime (NSDate lastDate) {
			if (lastDate == null)
				throw new ArgumentNullException ("lastDate");
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetLimitDatetime_Handle, lastDate.Handle);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetLimitDatetime_Handle, lastDate.Handle);
			}
		}

		const string selIsValidDatetime = "isValidDatetime";
		private static readonly IntPtr selIsValidDatetimeHandle = Selector.GetHandle ("isValidDatetime");

		[Export ("isValidDatetime")]
		public virtual bool IsValidDatetime () {
			if (IsDirectBinding) {
				return Messaging.bool_objc_msgSend (this.Handle, selIsValidDatetimeHandle);
			} else {
				return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsValidDatetimeHandle);
			}
		}

		const string selLimitDate = "limitDate";
		private static readonly IntPtr selLimitDateHandle = Selector.GetHandle ("limitDate");

		/// <summary>
		/// GetNSObject supplies a managed wrapper for the returned handle. The cast assumes the
		/// native method returns an NSDate and throws InvalidCastException for any other object
		/// type.
		/// </summary>
		[Export ("limitDate")]
		public virtual NSDate LimitDate () {
			if (IsDirectBinding) {
				return (NSDate)Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selLimitDateHandle));
			} else {
				return (NSDate)Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selLimitDateHandle));
			}
		}

		const string selSetUserObjectForKey_ = "setUserObject:forKey:";
		private static readonly IntPtr selSetUserObjectForKey_Handle = Selector.GetHandle ("setUserObject:forKey:");

		/// <summary>
		/// Both objects are sent as raw handles in the selector's order, obj first and then key,
		/// with no temporary objects to release.
		/// </summary>
		[Export ("setUserObject:forKey:")]
		public virtual void SetUserObject (NSObject obj, NSObject key) {
			if (obj == null)
				throw new ArgumentNullException ("obj");
			if (key == null)
				throw new ArgumentNullException ("key");
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selSetUserObjectForKey_Handle, obj.Handle, key.Handle);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selSetUserObjectForKey_Handle, obj.Handle, key.Handle);
			}
		}

		const string selUserObjectForKey_ = "userObjectForKey:";
		private static readonly IntPtr selUserObjectForKey_Handle = Selector.GetHandle ("userObjectForKey:");

		/// <summary>
		/// The result comes back typed as NSObject, so callers cast it to whatever type they stored
		/// with SetUserObject.
		/// </summary>
		[Export ("userObjectForKey:")]
		public virtual NSObject UserObjectForKey (NSObject key) {
			if (key == null)
				throw new ArgumentNullException ("key");
			if (IsDirectBinding) {
				return Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selUserObjectForKey_Handle, key.Handle));
			} else {
				return Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, selUserObjectForKey_Handle, key.Handle));
			}
		}

		#endregion
		/// <summary>
		/// The class handle is looked up by name once, and ClassHandle returns it so the runtime
		/// treats instances as the native IMRegisterMgr class.
		/// </summary>
		private static readonly IntPtr class_ptr = Class.GetHandle ("IMRegisterMgr");

		public override IntPtr ClassHandle { get { return class_ptr; } }
	}
}
