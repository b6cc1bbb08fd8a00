// Stands in for AppKit's NSApplication and the start of a MonoMac program: NSApplication.Main reads
// the bundle's Info.plist (NSMainNibFile), loads that "nib" (Resources/<NSMainNibFile>.xml: the
// application delegate's class and the main menu), calls the delegate's WillFinishLaunching and
// FinishedLaunching, then runs the main loop (the main-thread queue and the typed lines) until
// Terminate. Sheets and modal sessions are kept here; a modal session keeps serving the queue.
//
// The nib file:
//   <nib delegate="AppDelegate">                       the delegate's [Register] name
//     <menu title="MobileTrans">                       one menu of the main menu
//       <item title="Quit" action="terminate:" target="app" key="q"/>
//       <menu title="More"> ... </menu>                a submenu
//     </menu>
//   </nib>
// target: "delegate" (the application delegate), "app" (NSApp) or none (the delegate if it
// answers the action, else NSApp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MonoMac.Foundation;
using MonoMac.Host;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit {

	[Register ("NSApplication", true)]
	public class NSApplication : NSObject {
		class Session {
			public NSWindow Window;
			public int? Result;
		}

		public static readonly NSApplication SharedApplication = new NSApplication ();
		readonly List<Session> sessions = new List<Session> ();

		public NSObject WeakDelegate { get; set; }

		public NSApplicationDelegate Delegate {
			get { return WeakDelegate as NSApplicationDelegate; }
			set { WeakDelegate = value; }
		}

		public NSMenu MainMenu { get; set; }

		public NSWindow ModalWindow {
			get { lock (sessions) return sessions.LastOrDefault (s => s.Result == null)?.Window; }
		}

		public static void Init ()
		{
			MainThread.Adopt ();
		}

		public static void Main (string[] args)
		{
			Init ();
			var app = SharedApplication;
			var nib = NSBundle.MainBundle.ObjectForInfoDictionary ("NSMainNibFile")?.ToString ();
			if (nib == null)
				throw new InvalidOperationException ("The bundle's Info.plist names no NSMainNibFile: " + NSBundle.MainBundle.BundlePath);
			app.LoadNib (Path.Combine (NSBundle.MainBundle.ResourcePath, nib + ".xml"));
			TextUI.ReadStdin ();
			app.SendToDelegate ("applicationWillFinishLaunching:", new NSNotification ("NSApplicationWillFinishLaunchingNotification", app));
			app.SendToDelegate ("applicationDidFinishLaunching:", new NSNotification ("NSApplicationDidFinishLaunchingNotification", app));
			MainThread.RunUntil (() => false);
		}

		void LoadNib (string path)
		{
			var root = XDocument.Load (path).Root;
			var name = (string) root.Attribute ("delegate");
			if (name != null) {
				var type = AppDomain.CurrentDomain.GetAssemblies ().SelectMany (TypesOf)
					.FirstOrDefault (t => t.GetCustomAttribute<RegisterAttribute> (false)?.Name == name)
					?? throw new InvalidOperationException ("No class is registered as " + name);
				WeakDelegate = (NSObject) Activator.CreateInstance (type);
			}
			MainMenu = LoadMenu (root);
		}

		static IEnumerable<Type> TypesOf (Assembly assembly)
		{
			try {
				return assembly.GetTypes ();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where (t => t != null);
			}
		}

		NSMenu LoadMenu (XElement e)
		{
			var menu = new NSMenu ((string) e.Attribute ("title") ?? "MainMenu");
			foreach (var child in e.Elements ()) {
				var item = new NSMenuItem ((string) child.Attribute ("title") ?? "");
				if (child.Name == "menu")
					item.Submenu = LoadMenu (child);
				else {
					var action = (string) child.Attribute ("action");
					item.Action = action == null ? null : new Selector (action);
					var target = (string) child.Attribute ("target");
					item.Target = target == "delegate" ? WeakDelegate : target == "app" ? this : null;
					item.KeyEquivalent = (string) child.Attribute ("key") ?? "";
				}
				menu.AddItem (item);
			}
			return menu;
		}

		internal object SendToDelegate (string selector, params object[] args)
		{
			var d = WeakDelegate;
			return d != null && Runtime.RespondsTo (d.Handle, selector) ? Runtime.Send (d, selector, args) : null;
		}

		// A chosen menu item performs its action on its target.
		internal void Perform (NSMenuItem item)
		{
			var target = item.Target;
			// A nil target is tried on the application delegate and then on NSApp only. AppKit
			// instead sends a nil-targeted action along the responder chain, starting at the key
			// window's first responder and reaching NSApp before its delegate.
			if (target == null)
				target = WeakDelegate != null && Runtime.RespondsTo (WeakDelegate.Handle, item.Action.Name) ? WeakDelegate : this;
			Runtime.Send (target.Handle, item.Action.Handle, item.Action.Name.Contains (":") ? new object[] { item } : new object [0]);
		}

		public void BeginSheet (NSWindow sheet, NSWindow docWindow)
		{
			Begin (sheet, docWindow, null);
		}

		public void BeginSheet (NSWindow sheet, NSWindow docWindow, NSAction onEnded)
		{
			Begin (sheet, docWindow, code => onEnded ());
		}

		public void BeginSheet (NSWindow sheet, NSWindow docWindow, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
		{
			Begin (sheet, docWindow, code => Runtime.Send (modalDelegate.Handle, didEndSelector.Handle, sheet, code, contextInfo));
		}

		void Begin (NSWindow sheet, NSWindow docWindow, Action<int> ended)
		{
			sheet.SheetParent = docWindow;
			sheet.SheetEnded = ended;
			if (docWindow != null)
				docWindow.AttachedSheet = sheet;
			sheet.Show ("NSApplication beginSheet:modalForWindow: " + sheet.Name + " " + docWindow?.Name);
		}

		public void EndSheet (NSWindow sheet)
		{
			EndSheet (sheet, -1000);
		}

		public void EndSheet (NSWindow sheet, int returnCode)
		{
			TextUI.Print ("NSApplication endSheet:returnCode: " + sheet.Name + " " + returnCode);
			var parent = sheet.SheetParent;
			var ended = sheet.SheetEnded;
			sheet.SheetParent = null;
			sheet.SheetEnded = null;
			if (parent != null && parent.AttachedSheet == sheet)
				parent.AttachedSheet = null;
			// Only the callback given to BeginSheet runs here. AppKit also posts
			// windowDidEndSheet: to the document window's delegate, which this stub never sends.
			ended?.Invoke (returnCode);
		}

		public int RunModalForWindow (NSWindow theWindow)
		{
			return RunModal (theWindow, null, "NSApplication runModalForWindow: " + theWindow.Name, false);
		}

		// A modal session: the main loop runs inside it until the session is stopped. An alert's
		// window (shown as a sheet when sheetOn is given) goes away with its session.
		internal int RunModal (NSWindow window, NSWindow sheetOn, string line, bool alert)
		{
			if (!MainThread.IsCurrent) {
				int code = 0;
				MainThread.Invoke (() => code = RunModal (window, sheetOn, line, alert));
				return code;
			}
			if (sheetOn != null) {
				window.SheetParent = sheetOn;
				sheetOn.AttachedSheet = window;
			}
			var session = new Session { Window = window };
			lock (sessions)
				sessions.Add (session);
			window.Show (line);
			MainThread.RunUntil (() => session.Result.HasValue);
			lock (sessions)
				sessions.Remove (session);
			if (alert) {
				window.Hide ();
				if (window.SheetParent != null)
					EndSheet (window, session.Result.Value);
			}
			return session.Result.Value;
		}

		public void StopModal ()
		{
			StopModalWithCode (-1000);
		}

		public void StopModalWithCode (int returnCode)
		{
			Stop (null, returnCode);
		}

		internal void StopModalFor (NSWindow window, int returnCode)
		{
			Stop (window, returnCode);
		}

		void Stop (NSWindow window, int returnCode)
		{
			Session session;
			lock (sessions)
				session = sessions.LastOrDefault (s => s.Result == null && (window == null || s.Window == window));
			if (session == null)
				return;
			TextUI.Print ("NSApplication stopModalWithCode: " + returnCode + " " + session.Window.Name);
			session.Result = returnCode;
		}

		/// <summary>
		/// AppKit's hide: hides all of the application's windows and activates another application.
		/// This stub only prints a line, so every shown window still reports IsVisible.
		/// </summary>
		[Export ("hide:")]
		public void Hide (NSObject sender)
		{
			TextUI.Print ("NSApplication hide:");
		}

		// Tells the delegate (applicationWillTerminate:) and ends the process with exit code 0.
		[Export ("terminate:")]
		public void Terminate (NSObject sender)
		{
			TextUI.Print ("NSApplication terminate:");
			// AppKit first asks the delegate's applicationShouldTerminate:, which can cancel or
			// delay quitting, and it posts the will-terminate notification to observers. This stub
			// skips both: it calls only the delegate's applicationWillTerminate: and then always
			// exits.
			SendToDelegate ("applicationWillTerminate:", new NSNotification ("NSApplicationWillTerminateNotification", this));
			TextUI.Exit (0);
		}

		internal void LastWindowClosed ()
		{
			if (SendToDelegate ("applicationShouldTerminateAfterLastWindowClosed:", this) is bool quit && quit)
				Terminate (this);
		}
	}

	[Register ("NSApplicationDelegate", true)]
	[Model]
	public class NSApplicationDelegate : NSObject {
		[Export ("applicationWillFinishLaunching:")]
		public virtual void WillFinishLaunching (NSNotification notification)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("applicationDidFinishLaunching:")]
		public virtual void FinishedLaunching (NSObject notification)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("applicationWillTerminate:")]
		public virtual void WillTerminate (NSNotification notification)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("applicationShouldTerminateAfterLastWindowClosed:")]
		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}

	[Register ("NSWindowDelegate", true)]
	[Model]
	public class NSWindowDelegate : NSObject {
		[Export ("windowDidEndSheet:")]
		public virtual void DidEndSheet (NSNotification notification)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}

	[Register ("NSMenu", true)]
	public class NSMenu : NSObject {
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu (string aTitle)
		{
			Title = aTitle;
		}

		public string Title { get; set; }

		public int Count {
			get { return items.Count; }
		}

		public void AddItem (NSMenuItem newItem)
		{
			items.Add (newItem);
		}

		public NSMenuItem ItemAt (int index)
		{
			return items [index];
		}

		public NSMenuItem[] ItemArray ()
		{
			return items.ToArray ();
		}
	}

	[Register ("NSMenuItem", true)]
	public class NSMenuItem : NSObject {
		public NSMenuItem (string title)
		{
			Title = title;
		}

		public string Title { get; set; }
		public NSMenu Submenu { get; set; }
		public NSObject Target { get; set; }
		public Selector Action { get; set; }
		public string KeyEquivalent { get; set; }
		public bool Hidden { get; set; }

		public bool HasSubmenu {
			get { return Submenu != null; }
		}

		public override string Description {
			get { return Title; }
		}
	}
}
