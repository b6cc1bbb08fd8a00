// Stands in for the native register window controller "RegisterCtl": the register window (shown as a
// sheet on the first window, or as a window), where "register EMAIL SERIAL" typed on stdin goes to
// its delegate (registerEmail:sn:, the licence manager, which refuses), and its links, which are
// printed (Info.plist keys SupportURL, HelpOnlineURL, BuyURL). Closing the window ends its sheet or
// its modal session.
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.Host;
using MonoMac.ObjCRuntime;

namespace MonoMac.StandIns {

	[NativeClass ("RegisterCtl")]
	class RegisterCtl : NativeObject {
		readonly NSWindow regWnd = new NSWindow ("registerWindow");
		IntPtr registerDelegate;
		NSWindow firstWindow;

		public RegisterCtl ()
		{
			regWnd.WillClose += (sender, e) => {
				if (regWnd.SheetParent != null)
					NSApplication.SharedApplication.EndSheet (regWnd);
				if (NSApplication.SharedApplication.ModalWindow == regWnd)
					NSApplication.SharedApplication.StopModal ();
			};
			TextUI.Register = Register;
		}

		void Register (string email, string sn)
		{
			if (!regWnd.IsVisible) {
				TextUI.Print ("RegisterCtl: the register window is not open");
				return;
			}
			var accepted = registerDelegate != IntPtr.Zero && (bool) Runtime.Convert (Runtime.Send (registerDelegate, Selector.GetHandle ("registerEmail:sn:"), email, sn), typeof (bool));
			TextUI.Print ("RegisterCtl: " + (accepted ? "registered" : "the email and serial were refused"));
			if (accepted)
				regWnd.Close ();
		}

		[Export ("setDelegate:")]
		void SetDelegate (IntPtr value) => registerDelegate = value;

		[Export ("delegate")]
		IntPtr Delegate () => registerDelegate;

		[Export ("setFirstWindow:")]
		void SetFirstWindow (NSWindow window) => firstWindow = window;

		[Export ("firstWindow")]
		NSWindow FirstWindow () => firstWindow;

		[Export ("regWnd")]
		NSWindow RegWnd () => regWnd;

		[Export ("showRegisterSheet:")]
		void ShowRegisterSheet (NSObject sender)
		{
			if (firstWindow != null && firstWindow.IsVisible)
				NSApplication.SharedApplication.BeginSheet (regWnd, firstWindow);
			else
				regWnd.MakeKeyAndOrderFront (sender);
		}

		[Export ("updateState")]
		void UpdateState () { }

		[Export ("clickSupportURL:")]
		void ClickSupportURL (NSObject sender) => Open ("SupportURL");

		[Export ("clickHelpOnlineURL:")]
		void ClickHelpOnlineURL (NSObject sender) => Open ("HelpOnlineURL");

		[Export ("clickBuyURL:")]
		void ClickBuyURL (NSObject sender) => Open ("BuyURL");

		static void Open (string key)
		{
			var url = NSBundle.MainBundle.ObjectForInfoDictionary (key);
			if (url == null)
				TextUI.Print ("RegisterCtl: Info.plist has no " + key);
			else
				NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl (url.ToString ()));
		}
	}
}
