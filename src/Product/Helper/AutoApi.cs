/*
 * Exposes a native Objective-C class named WSHPHelper to C# code. Each property and method sends
 * one Objective-C message through a selector handle resolved when the type is first used.
 * IsDirectBinding, set in every constructor, decides whether a message goes to the object itself
 * or to its native superclass implementation. String arguments become native NSStrings before the
 * send and are released after it. Managed wrappers for the registration delegate and the suite
 * info objects are held in fields until Dispose finds the native handle gone. Share returns the
 * instance obtained from the class itself, and two enums describe registration check types and
 * results.
 */
namespace Product.Helper 
{
	using System;
	using System.ComponentModel;
	using MonoMac.Foundation;
	using MonoMac.ObjCRuntime;
	
	/// <summary>
	/// The true argument marks this type as a wrapper around a native class that already exists, so
	/// the runtime does not create a new Objective-C class for it.
	/// </summary>
	[Register ("WSHPHelper", true)]
	public class WSHPHelper : NSObject {
		
		/// <summary>
		/// Native selector names, written exactly as the Objective-C side declares them, including
		/// their spelling and the trailing colon for each argument.
		/// </summary>
		const string selSetRegCheckDelegate_ = "setRegCheckDelegate:";
		const string selSetIsTestEnvionment_ = "setIsTestEnvionment:";
		const string selIsTestEnvironment = "isTestEnvironment";
		const string selSetDataCollectPID_ = "setDataCollectPID:";
		const string selProductCollectStatus = "productCollectStatus";
		const string selSetProductCollectStatus_ = "setProductCollectStatus:";
		const string selRegSuiteInfo = "regSuiteInfo";
		const string selUnRegSuiteInfo = "unRegSuiteInfo";
		const string selNetErrorPagePath = "netErrorPagePath";
		const string selSetTipsEnable_ = "setTipsEnable:";
		const string selShare = "share";
		const string selStartHelper = "startHelper";
		const string selStopHelper = "stopHelper";
		const string selLocalRegisterEmail_ = "localRegisterEmail:";
		const string selRegCheckVersionEmailLangIDCheckType_ = "RegCheck:version:email:langID:checkType:";
		const string selCommIncreaseDataCollectKey_ = "commIncreaseDataCollect:key:";
		const string selAutoCreatedIncreaseDataCollectKey_ = "autoCreatedIncreaseDataCollect:key:";
		const string selCustomStringDataCollectValue_ = "customStringDataCollect:value:";
		const string selDirectUploadData = "directUploadData";
		
		/// <summary>
		/// Each selector is resolved to its runtime handle once, in the static initializer, so the
		/// per-call sends reuse the same IntPtr.
		/// </summary>
		static readonly IntPtr selSetRegCheckDelegate_Handle = Selector.GetHandle ("setRegCheckDelegate:");
		static readonly IntPtr selSetIsTestEnvionment_Handle = Selector.GetHandle ("setIsTestEnvionment:");
		static readonly IntPtr selIsTestEnvironmentHandle = Selector.GetHandle ("isTestEnvironment");
		static readonly IntPtr selSetDataCollectPID_Handle = Selector.GetHandle ("setDataCollectPID:");
		static readonly IntPtr selProductCollectStatusHandle = Selector.GetHandle ("productCollectStatus");
		static readonly IntPtr selSetProductCollectStatus_Handle = Selector.GetHandle ("setProductCollectStatus:");
		static readonly IntPtr selRegSuiteInfoHandle = Selector.GetHandle ("regSuiteInfo");
		static readonly IntPtr selUnRegSuiteInfoHandle = Selector.GetHandle ("unRegSuiteInfo");
		static readonly IntPtr selNetErrorPagePathHandle = Selector.GetHandle ("netErrorPagePath");
		static readonly IntPtr selSetTipsEnable_Handle = Selector.GetHandle ("setTipsEnable:");
		static readonly IntPtr selShareHandle = Selector.GetHandle ("share");
		static readonly IntPtr selStartHelperHandle = Selector.GetHandle ("startHelper");
		static readonly IntPtr selStopHelperHandle = Selector.GetHandle ("stopHelper");
		static readonly IntPtr selLocalRegisterEmail_Handle = Selector.GetHandle ("localRegisterEmail:");
		static readonly IntPtr selRegCheckVersionEmailLangIDCheckType_Handle = Selector.GetHandle ("RegCheck:version:email:langID:checkType:");
		static readonly IntPtr selCommIncreaseDataCollectKey_Handle = Selector.GetHandle ("commIncreaseDataCollect:key:");
		static readonly IntPtr selAutoCreatedIncreaseDataCollectKey_Handle = Selector.GetHandle ("autoCreatedIncreaseDataCollect:key:");
		static readonly IntPtr selCustomStringDataCollectValue_Handle = Selector.GetHandle ("customStringDataCollect:value:");
		static readonly IntPtr selDirectUploadDataHandle = Selector.GetHandle ("directUploadData");
		/// <summary>
		/// The native class is looked up by name. ClassHandle reports it, and Share sends its
		/// message straight to it.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("WSHPHelper");
		
		/// <summary>
		/// These fields keep the last managed object passed in or returned on each path reachable
		/// from this wrapper. Dispose clears them.
		/// </summary>
		object __mt_RegCheckDelegate_var;
		object __mt_RegSuiteInfo_var;
		object __mt_UnRegSuiteInfo_var;
		
		public override IntPtr ClassHandle { get { return class_ptr; } }
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public WSHPHelper () : base (NSObjectFlag.Empty)
		{
			// Only an instance whose runtime type is declared in the binding's own assembly sends
			// messages to itself. A subclass from another assembly uses objc_msgSendSuper, so the
			// message reaches the native WSHPHelper implementation rather than the subclass's
			// exported override of the same selector.
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
			if (IsDirectBinding) {
				// The handle already set up by the base constructor is replaced by whatever init
				// returns, because an Objective-C initializer may return a different object than
				// the one it was sent to.
				Handle = Messaging.IntPtr_objc_msgSend (this.Handle, Selector.Init);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.Init);
			}
		}
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("initWithCoder:")]
		public WSHPHelper (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
			if (IsDirectBinding) {
				// Same pattern as the parameterless constructor, but it sends initWithCoder: with
				// the coder's native handle. A null coder would fail on coder.Handle before any
				// message is sent.
				Handle = Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.InitWithCoder, coder.Handle);
			} else {
				Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.InitWithCoder, coder.Handle);
			}
		}
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPHelper (NSObjectFlag t) : base (t)
		{
			// This constructor sends no init. The NSObjectFlag is passed through to the base, and
			// only the binding mode is recorded.
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
		}
		
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public WSHPHelper (IntPtr handle) : base (handle)
		{
			// Wraps a native object that already exists at this handle, as Runtime.GetNSObject
			// does for Share and the suite info getters. No init is sent.
			IsDirectBinding = GetType ().Assembly == ProductHelper.Messaging.this_assembly;
		}
		
		public virtual CBSRegCheckerDelegate RegCheckDelegate {
			[Export ("setRegCheckDelegate:")]
			set {
				// Null is rejected because the native side receives value.Handle, and clearing the
				// delegate is not possible through this setter.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetRegCheckDelegate_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetRegCheckDelegate_Handle, value.Handle);
				}
				// The managed delegate is stored only after the native setter returns, so its
				// wrapper stays referenced from this object while the native helper holds its
				// handle.
				__mt_RegCheckDelegate_var = value;
			}
		}
		
		/// <summary>
		/// This property is write-only. Reading the flag goes through IsTestEnvironment, which
		/// sends a different selector.
		/// </summary>
		public virtual bool IsTestEnvionment {
			[Export ("setIsTestEnvionment:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_bool (this.Handle, selSetIsTestEnvionment_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetIsTestEnvionment_Handle, value);
				}
			}
		}
		
		public virtual bool IsTestEnvironment {
			[Export ("isTestEnvironment")]
			get {
				if (IsDirectBinding) {
					return Messaging.bool_objc_msgSend (this.Handle, selIsTestEnvironmentHandle);
				} else {
					return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsTestEnvironmentHandle);
				}
			}
		}
		
		public virtual string DataCollectPID {
			[Export ("setDataCollectPID:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				// The native string exists only for the duration of the send and is released right
				// after. The native side must copy or retain it if it keeps the value.
				var nsvalue = NSString.CreateNative (value);
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetDataCollectPID_Handle, nsvalue);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDataCollectPID_Handle, nsvalue);
				}
				NSString.ReleaseNative (nsvalue);
			}
		}
		
		public virtual bool ProductCollectStatus {
			[Export ("productCollectStatus")]
			get {
				if (IsDirectBinding) {
					return Messaging.bool_objc_msgSend (this.Handle, selProductCollectStatusHandle);
				} else {
					return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selProductCollectStatusHandle);
				}
			}
			[Export ("setProductCollectStatus:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_bool (this.Handle, selSetProductCollectStatus_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetProductCollectStatus_Handle, value);
				}
			}
		}
		
		public virtual WSHPSuiteInfo RegSuiteInfo {
			[Export ("regSuiteInfo")]
			get {
				WSHPSuiteInfo ret;
				if (IsDirectBinding) {
					// Runtime.GetNSObject returns the managed wrapper already mapped to the
					// returned handle, or creates one. A nil result comes back as null, and that
					// null also overwrites the cached field.
					ret = ((WSHPSuiteInfo) (Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selRegSuiteInfoHandle))));
				} else {
					ret = ((WSHPSuiteInfo) (Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRegSuiteInfoHandle))));
				}
				// Each read replaces the previously cached wrapper, so only the most recent result
				// is kept reachable here.
				__mt_RegSuiteInfo_var = ret;
				return ret;
			}
		}
		
		public virtual WSHPSuiteInfo UnRegSuiteInfo {
			[Export ("unRegSuiteInfo")]
			get {
				WSHPSuiteInfo ret;
				if (IsDirectBinding) {
					ret = ((WSHPSuiteInfo) (Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (this.Handle, selUnRegSuiteInfoHandle))));
				} else {
					ret = ((WSHPSuiteInfo) (Runtime.GetNSObject (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selUnRegSuiteInfoHandle))));
				}
				// Same caching as RegSuiteInfo, in a separate field, so the registered and
				// unregistered suite info objects do not displace each other.
				__mt_UnRegSuiteInfo_var = ret;
				return ret;
			}
		}
		
		public virtual string NetErrorPagePath {
			[Export ("netErrorPagePath")]
			get {
				if (IsDirectBinding) {
					// NSString.FromHandle copies the native string into a managed string. A nil
					// path yields null.
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (this.Handle, selNetErrorPagePathHandle));
				} else {
					return NSString.FromHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selNetErrorPagePathHandle));
				}
			}
		}
		
		public virtual bool TipsEnable {
			[Export ("setTipsEnable:")]
			set {
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_bool (this.Handle, selSetTipsEnable_Handle, value);
				} else {
					Messaging.void_objc_msgSendSuper_bool (this.SuperHandle, selSetTipsEnable_Handle, value);
				}
			}
		}
		
		[Export ("share")]
		public static WSHPHelper Share ()
		{
			// Static, so there is no instance to check IsDirectBinding on. The message always goes
			// straight to the class object, and the returned handle is mapped to a WSHPHelper
			// wrapper, or to null for nil.
			return ((WSHPHelper) (Runtime.GetNSObject (Messaging.IntPtr_objc_msgSend (class_ptr, selShareHandle))));
		}
		
		[Export ("startHelper")]
		public virtual void StartHelper ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStartHelperHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStartHelperHandle);
			}
		}
		
		[Export ("stopHelper")]
		public virtual void StopHelper ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStopHelperHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStopHelperHandle);
			}
		}
		
		[Export ("localRegisterEmail:")]
		public virtual void LocalRegisterEmail (string email)
		{
			// The argument is checked before any native string is created, so a null email throws
			// without allocating anything.
			if (email == null)
				throw new ArgumentNullException ("email");
			var nsemail = NSString.CreateNative (email);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selLocalRegisterEmail_Handle, nsemail);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selLocalRegisterEmail_Handle, nsemail);
			}
			NSString.ReleaseNative (nsemail);
		}
		
		[Export ("RegCheck:version:email:langID:checkType:")]
		public virtual bool RegCheck (string productID, string version, string email, string langID, CBSRegCheckType checkType)
		{
			// All four strings are validated before any conversion. If version is null, for
			// example, productID has not yet been converted, so nothing has to be released on that
			// path.
			if (productID == null)
				throw new ArgumentNullException ("productID");
			if (version == null)
				throw new ArgumentNullException ("version");
			if (email == null)
				throw new ArgumentNullException ("email");
			if (langID == null)
				throw new ArgumentNullException ("langID");
			var nsproductID = NSString.CreateNative (productID);
			var nsversion = NSString.CreateNative (version);
			var nsemail = NSString.CreateNative (email);
			var nslangID = NSString.CreateNative (langID);
			bool ret;
			if (IsDirectBinding) {
				// checkType is passed as its underlying int. RcCheckOnStart sends 0 and
				// rCheckOnRegister sends 1, matching their declaration order. The helper with this
				// exact signature lives in ProductHelper.Messaging rather than the standard
				// Messaging class.
				ret = ProductHelper.Messaging.bool_objc_msgSend_IntPtr_IntPtr_IntPtr_IntPtr_int (this.Handle, selRegCheckVersionEmailLangIDCheckType_Handle, nsproductID, nsversion, nsemail, nslangID, (int) checkType);
			} else {
				ret = ProductHelper.Messaging.bool_objc_msgSendSuper_IntPtr_IntPtr_IntPtr_IntPtr_int (this.SuperHandle, selRegCheckVersionEmailLangIDCheckType_Handle, nsproductID, nsversion, nsemail, nslangID, (int) checkType);
			}
			// The four native strings are released in creation order, only after the call has
			// returned its bool.
			NSString.ReleaseNative (nsproductID);
			NSString.ReleaseNative (nsversion);
			NSString.ReleaseNative (nsemail);
			NSString.ReleaseNative (nslangID);
			return ret;
		}
		
		[Export ("commIncreaseDataCollect:key:")]
		public virtual void CommIncreaseDataCollect (string target, string key)
		{
			if (target == null)
				throw new ArgumentNullException ("target");
			if (key == null)
				throw new ArgumentNullException ("key");
			// target and key travel as two separate NSString arguments, in the order the selector
			// commIncreaseDataCollect:key: declares them.
			var nstarget = NSString.CreateNative (target);
			var nskey = NSString.CreateNative (key);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selCommIncreaseDataCollectKey_Handle, nstarget, nskey);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selCommIncreaseDataCollectKey_Handle, nstarget, nskey);
			}
			NSString.ReleaseNative (nstarget);
			NSString.ReleaseNative (nskey);
		}
		
		[Export ("autoCreatedIncreaseDataCollect:key:")]
		public virtual void AutoCreatedIncreaseDataCollect (string target, string key)
		{
			if (target == null)
				throw new ArgumentNullException ("target");
			if (key == null)
				throw new ArgumentNullException ("key");
			// Identical marshalling to CommIncreaseDataCollect. Only the selector differs, so the
			// native side alone distinguishes the two counters.
			var nstarget = NSString.CreateNative (target);
			var nskey = NSString.CreateNative (key);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selAutoCreatedIncreaseDataCollectKey_Handle, nstarget, nskey);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selAutoCreatedIncreaseDataCollectKey_Handle, nstarget, nskey);
			}
			NSString.ReleaseNative (nstarget);
			NSString.ReleaseNative (nskey);
		}
		
		[Export ("customStringDataCollect:value:")]
		public virtual void CustomStringDataCollect (string target, string value)
		{
			if (target == null)
				throw new ArgumentNullException ("target");
			if (value == null)
				throw new ArgumentNullException ("value");
			// The value is sent as an NSString paired with target. It is not a key to increment,
			// unlike the two IncreaseDataCollect methods.
			var nstarget = NSString.CreateNative (target);
			var nsvalue = NSString.CreateNative (value);
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selCustomStringDataCollectValue_Handle, nstarget, nsvalue);
			} else {
				Messaging.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selCustomStringDataCollectValue_Handle, nstarget, nsvalue);
			}
			NSString.ReleaseNative (nstarget);
			NSString.ReleaseNative (nsvalue);
		}
		
		[Export ("directUploadData")]
		public virtual void DirectUploadData ()
		{
			// Takes no arguments and returns nothing. Any result of the upload is visible only
			// through whatever the native side does.
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selDirectUploadDataHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selDirectUploadDataHandle);
			}
		}
		
		protected override void Dispose (bool disposing)
		{
			// The base dispose runs first. The cached references are dropped only if it has
			// cleared the native handle, so a still-live native object keeps its managed delegate
			// and suite info wrappers.
			base.Dispose (disposing);
			if (this.Handle == IntPtr.Zero) {
				__mt_RegCheckDelegate_var = null;
				__mt_RegSuiteInfo_var = null;
				__mt_UnRegSuiteInfo_var = null;
			}
		}
	}
	
	/// <summary>
	/// Values are 0 through 3 by declaration order: rOK, rWarning, rError, rQuit.
	/// </summary>
	public enum CBSRegCheckResult {
		rOK,
		rWarning,
		rError,
		rQuit,
	}
	
	/// <summary>
	/// RegCheck casts this to int, so RcCheckOnStart is 0 and rCheckOnRegister is 1 on the native
	/// side.
	/// </summary>
	public enum CBSRegCheckType {
		RcCheckOnStart,
		rCheckOnRegister,
	}
}
