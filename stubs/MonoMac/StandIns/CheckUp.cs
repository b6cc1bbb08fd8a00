// Stands in for the crash reporter "CheckUp" (no binding of it exists in the program): it watches
// nothing and sends no report; starting and stopping it are printed.
using MonoMac.Host;

namespace Product.Helper {

	public static class CheckUp {
		public static void runCrashReporter ()
		{
			TextUI.Print ("CheckUp runCrashReporter (no report is sent)");
		}

		public static void stopCrashReporter ()
		{
			TextUI.Print ("CheckUp stopCrashReporter");
		}
	}
}
