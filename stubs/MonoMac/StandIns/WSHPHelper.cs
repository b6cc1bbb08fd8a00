// Stands in for the native product helper "WSHPHelper": the usage statistics are printed (one line
// per message) and sent nowhere; the online licence check reaches no server and tells its delegate
// it could not check (RegCheckResult:message: with 1, the warning), never a pass.
using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.StandIns {

	[NativeClass ("WSHPHelper")]
	class WSHPHelper : NativeObject {
		IntPtr regCheckDelegate;

		[Export ("setRegCheckDelegate:")]
		void SetRegCheckDelegate (IntPtr value) => regCheckDelegate = value;

		[Export ("RegCheck:version:email:langID:checkType:")]
		bool RegCheck (string productId, string version, string email, string langId, int checkType)
		{
			var target = regCheckDelegate;
			if (target != IntPtr.Zero)
				MainThread.Post (() => Runtime.Send (target, Selector.GetHandle ("RegCheckResult:message:"), 1, "The registration server cannot be reached."));
			return false;
		}

		[Export ("setDataCollectPID:")]
		void SetDataCollectPID (string pid) { }

		[Export ("startHelper")]
		void StartHelper () { }

		[Export ("stopHelper")]
		void StopHelper () { }

		[Export ("localRegisterEmail:")]
		void LocalRegisterEmail (string email) { }

		[Export ("commIncreaseDataCollect:key:")]
		void CommIncreaseDataCollect (string target, string key) { }

		[Export ("autoCreatedIncreaseDataCollect:key:")]
		void AutoCreatedIncreaseDataCollect (string target, string key) { }

		[Export ("customStringDataCollect:value:")]
		void CustomStringDataCollect (string target, string value) { }
	}
}
