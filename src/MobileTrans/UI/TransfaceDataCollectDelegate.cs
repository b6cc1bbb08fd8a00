/*
 * Defines an Objective-C model class whose exported selectors a subclass overrides to report
 * collected data and to return order-front places. Each constructor either creates the native
 * object by sending an init selector or wraps an existing handle, and records in IsDirectBinding
 * whether the concrete type belongs to the assembly holding TransfaceBinding.Messaging. The base
 * bodies of the exported methods all throw, so every subclass must override them and never call
 * base.
 */
using System;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace MobileTrans.UI
{
	[Register("TransfaceDataCollectDelegate", true)]
	[Model]
	public class TransfaceDataCollectDelegate : NSObject
	{
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export("init")]
		public TransfaceDataCollectDelegate() : base(NSObjectFlag.Empty)
		{
			// True only when the runtime type, which may be a subclass, is defined in the same
			// assembly as TransfaceBinding.Messaging.
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (this.IsDirectBinding)
			{
				base.Handle = Messaging.IntPtr_objc_msgSend(base.Handle, Selector.Init);
			}
			else
			{
				// For any other type, init goes to the superclass implementation through
				// SuperHandle instead of to the object itself.
				base.Handle = Messaging.IntPtr_objc_msgSendSuper(base.SuperHandle, Selector.Init);
			}	
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Export("initWithCoder:")]
		public TransfaceDataCollectDelegate(NSCoder coder) : base(NSObjectFlag.Empty)
		{
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
			if (this.IsDirectBinding)
			{
				// Reads coder.Handle, so a null coder throws before any message is sent.
				base.Handle = Messaging.IntPtr_objc_msgSend_IntPtr(base.Handle, Selector.InitWithCoder, coder.Handle);
			}
			else
			{
				base.Handle = Messaging.IntPtr_objc_msgSendSuper_IntPtr(base.SuperHandle, Selector.InitWithCoder, coder.Handle);
			}	
		}

		/// <summary>
		/// Sends no init selector; the base constructor gets the flag and no native object is
		/// initialised here.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TransfaceDataCollectDelegate(NSObjectFlag t) : base(t)
		{
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}

		/// <summary>
		/// Wraps an existing native handle as is, without sending any init message.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public TransfaceDataCollectDelegate(nint handle) : base(handle)
		{
			this.IsDirectBinding = GetType().Assembly == global::TransfaceBinding.Messaging.this_assembly;
		}

		[Export("collect:key:type:")]
		public virtual void CollectData(string target, string key, DataCollectType type)
		{
			// Subclasses must override this and must not call base, or this exception is thrown.
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("registerOrderFrontPlace")]
		public virtual FunctionOrderFrontPlace RegisterOrderFrontPlace()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}

		[Export("buyOrderFrontPlace")]
		public virtual FunctionOrderFrontPlace BuyOrderFrontPlace()
		{
			throw new You_Should_Not_Call_base_In_This_Method();
		}
	}
}
