// Stands in for AppKit's windows and alerts, rendered as text: showing, closing and sheets print one
// line each ("NSWindow makeKeyAndOrderFront: connectWindow"). The front window (the one shown last)
// is what a typed "answer CODE" or "close" reaches.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.Host;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit {

	[Register ("NSWindow", true)]
	public class NSWindow : NSObject {
		static readonly List<NSWindow> shown = new List<NSWindow> ();
		string title;

		internal NSWindow (string name)
		{
			Name = name;
		}

		// What the window is called in the printed lines.
		internal string Name { get; }

		// A stand-in's own handling of a typed answer (its buttons); without one, the answer closes
		// the window and ends its sheet or modal session with the code.
		internal Action<int> Answered;

		// The document window a sheet is attached to, and what runs when the sheet ends.
		internal NSWindow SheetParent;
		internal Action<int> SheetEnded;

		public event EventHandler WillClose;

		public string Title {
			get { return title; }
			set {
				title = value;
				TextUI.Print ("NSWindow setTitle: " + Name + " " + Runtime.Format (value));
			}
		}

		public NSWindow AttachedSheet { get; internal set; }

		public bool IsVisible {
			get { lock (shown) return shown.Contains (this); }
		}

		// The window shown last, or the sheet attached to it.
		internal static NSWindow Front {
			get {
				lock (shown) {
					var w = shown.LastOrDefault ();
					while (w?.AttachedSheet != null && shown.Contains (w.AttachedSheet))
						w = w.AttachedSheet;
					return w;
				}
			}
		}

		public void Center ()
		{
		}

		public void MakeKeyAndOrderFront (NSObject sender)
		{
			Show ("NSWindow makeKeyAndOrderFront: " + Name);
		}

		public void OrderOut (NSObject sender)
		{
			if (Hide ())
				TextUI.Print ("NSWindow orderOut: " + Name);
		}

		public void Close ()
		{
			TextUI.Print ("NSWindow close " + Name);
			WillClose?.Invoke (new NSNotification ("NSWindowWillCloseNotification", this), EventArgs.Empty);
			Hide ();
			if (Front == null)
				NSApplication.SharedApplication.LastWindowClosed ();
		}

		internal void Show (string line)
		{
			lock (shown) {
				shown.Remove (this);
				shown.Add (this);
			}
			TextUI.Print (line);
		}

		internal bool Hide ()
		{
			lock (shown)
				return shown.Remove (this);
		}

		internal void Answer (int code)
		{
			if (Answered != null) {
				Answered (code);
				return;
			}
			Close ();
			if (SheetParent != null)
				NSApplication.SharedApplication.EndSheet (this, code);
			NSApplication.SharedApplication.StopModalFor (this, code);
		}

		public override string Description {
			get { return Name; }
		}
	}

	[Register ("NSAlert", true)]
	public class NSAlert : NSObject {
		internal NSAlert (string name)
		{
			Window = new NSWindow (name);
			Window.Answered = code => {
				if (Window.SheetParent != null)
					NSApplication.SharedApplication.EndSheet (Window, code);
				Window.Hide ();
				NSApplication.SharedApplication.StopModalFor (Window, code);
			};
		}

		public NSWindow Window { get; }

		public int RunModal ()
		{
			return NSApplication.SharedApplication.RunModal (Window, null, "NSAlert runModal " + Window.Name + " (answer CODE)", true);
		}

		public int RunSheetModal (NSWindow window)
		{
			return NSApplication.SharedApplication.RunModal (Window, window, "NSAlert beginSheetModalForWindow: " + Window.Name + " " + window?.Name + " (answer CODE)", true);
		}
	}

	[Register ("NSImage", true)]
	public class NSImage : NSObject {
		readonly string name;

		public NSImage (string fileName)
		{
			name = fileName;
		}

		public static NSImage ImageNamed (string name)
		{
			return new NSImage (NSBundle.MainBundle.PathForResource (name, "png") ?? name);
		}

		public override string Description {
			get { return name; }
		}
	}

	[Register ("NSWorkspace", true)]
	public class NSWorkspace : NSObject {
		public static readonly NSWorkspace SharedWorkspace = new NSWorkspace ();

		// The URL is printed, not opened.
		public bool OpenUrl (NSUrl url)
		{
			TextUI.Print ("NSWorkspace openURL: " + url);
			return true;
		}

		// The application is printed, not launched.
		public bool LaunchApplication (string appName)
		{
			TextUI.Print ("NSWorkspace launchApplication: " + Runtime.Format (appName));
			return false;
		}
	}
}
