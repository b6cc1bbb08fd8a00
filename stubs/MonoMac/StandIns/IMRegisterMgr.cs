// Stands in for the native licence manager "IMRegisterMgr". It always refuses: no email and serial
// register, nothing is registered, and it makes no key. The program stays a trial.
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.StandIns {

	[NativeClass ("IMRegisterMgr")]
	class IMRegisterMgr : NativeObject {
		// The public key is taken and kept nowhere: no serial is ever checked against it.
		[Export ("loadKey:pid:")]
		bool LoadKey (string key, string pid) => !string.IsNullOrEmpty (key);

		[Export ("verifySN:sn:")]
		bool VerifySN (string email, string sn) => false;

		[Export ("registerEmail:sn:")]
		bool RegisterEmail (string email, string sn) => false;

		[Export ("isRegistered")]
		bool IsRegistered () => false;

		[Export ("regEmail")]
		string RegEmail () => null;

		[Export ("regSN")]
		string RegSN () => null;
	}
}
