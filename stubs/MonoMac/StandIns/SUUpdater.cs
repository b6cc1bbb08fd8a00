// Stands in for the updater framework's SUUpdater (no binding of it exists in the program): there is
// no update server, so a check finds no update.
using MonoMac.Foundation;
using MonoMac.Host;

namespace Product.Sparkle {

	[Register ("SUUpdater", true)]
	public class SUUpdater : NSObject {
		public NSObject Delegate { get; set; }
		public bool AutomaticallyChecksForUpdates { get; set; }
		public double UpdateCheckInterval { get; set; }

		public void CheckForUpdates (NSObject sender)
		{
			TextUI.Print ("SUUpdater checkForUpdates: no update found");
		}
	}
}
