// Stands in for the native helper class "TunesUtils" (iTunes' automatic sync with plugged phones).
// There is no iTunes here: the setting is only kept, starting off.
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.StandIns {

	[NativeClass ("TunesUtils")]
	class TunesUtils : NativeObject {
		static bool autoSync;

		[Export ("isiTunesAutoSyncOpened")]
		static bool IsiTunesAutoSyncOpened () => autoSync;

		[Export ("closeiTunesAutoSync")]
		static void CloseiTunesAutoSync () => autoSync = false;

		[Export ("openiTunesAutoSync")]
		static void OpeniTunesAutoSync () => autoSync = true;
	}
}
