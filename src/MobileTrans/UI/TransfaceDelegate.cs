/*
 * Declares an Objective-C model class for the transfer screen, whose exported selectors cover
 * device connection, swapping source and destination, starting, cancelling and ending a transfer,
 * marking content for transfer, device type lookup and trial registration. Its four constructors
 * follow one pattern: two create the native object by sending init or initWithCoder:, to the
 * object itself when the concrete type is in the TransfaceBinding.Messaging assembly and to its
 * superclass otherwise, and two only wrap a flag or an existing handle. Every exported method and
 * the one property setter throw in the base class, so a subclass must supply each behaviour it
 * uses.
 */
using System;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace MobileTrans.UI
{
	[Register("TransfaceDelegate", true)]
	[Model]
	public class TransfaceDelegate : NSObject
	{
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export("init")]
		public TransfaceDelegate() : base(NSObjectFlag.Empty)
		{
			// IsDirectBinding decides below whether init is sent directly or through the
			// superclass.
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (this.IsDirectBinding)
			{
				base.Handle = Messaging.IntPtr_objc_msgSend(base.Handle, Selector.Init);
			}
			else
			{
				base.Handle = Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, Selector.Init);
			}	
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export("initWithCoder:")]
		public TransfaceDelegate(NSCoder coder) : base(NSObjectFlag.Empty)
		{
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (this.IsDirectBinding)
			{
				// The coder must not be null, because its Handle is read here.
				base.Handle = Messaging.IntPtr_objc_msgSend_IntPtr(base.Handle, Selector.InitWithCoder, coder.Handle);
			}
			else
			{
				base.Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr(base.SuperHandle, Selector.InitWithCoder, coder.Handle);
			}	
		}

		/// <summary>
		/// Only sets IsDirectBinding; no init selector is sent.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TransfaceDelegate(NSObjectFlag t) : base(t)
		{
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TransfaceDelegate(nint handle) : base(handle)
		{
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}

		/// <summary>
		/// Write-only from managed code, since it has no getter, and the base setter always throws.
		/// </summary>
		public virtual bool ClearDestination
		{
			[Export("setClearDestination:")]
			set
			{
				throw new ModelNotImplementedException();
			}
		}

		[Export("stopConnectDevice:")]
		public virtual void StopConnectDevice(MobileIdentifier nMobileID)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("retryConnectDevice:")]
		public virtual void RetryConnectDevice(MobileIdentifier nMobileID)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("swapSourceAndDestination")]
		public virtual void SwapSourceAndDestination()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("readSupportedList")]
		public virtual void ReadSupportedList()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("startTransfer")]
		public virtual void StartTransfer()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("cancelTransfer")]
		public virtual void CancelTransfer()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("endTransfer")]
		public virtual void EndTransfer()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("randomReplaceMobile")]
		public virtual void RandomReplaceMobile()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		/// <summary>
		/// The managed name differs from the exported selector setContent:isTransfer:, which is
		/// what the native side calls.
		/// </summary>
		[Export("setContent:isTransfer:")]
		public virtual void SetContentTransfering(TransferContent nContent, bool bTransfer)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		/// <summary>
		/// An override must return a MobileSystemType; the base body never returns and only throws.
		/// </summary>
		[Export("getDeviceType:")]
		public virtual MobileSystemType GetDeviceType(MobileIdentifier nMobileID)
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("trialRegist")]
		public virtual void TrialRegist()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
	}
}
