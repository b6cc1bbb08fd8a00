using MonoMac.AppKit;

namespace MobileTrans
{
	class MainClass
	{
		static void Main(string[] args)
		{
			// Init has to come before any AppKit use. Main then runs the event loop until the
			// application quits.
			NSApplication.Init();
			NSApplication.Main(args);
		}
	}
}
