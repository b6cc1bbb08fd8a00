// Stands in for the screen, the mouse and the keyboard of the Mac: what the windows show is printed
// as lines on stdout, and each line typed on stdin is one command, run on the main thread:
//   SELECTOR ARG...      a message to the UI's delegate (startTransfer, setContent:isTransfer: 1 1);
//                        words become the numbers, flags (1/0) or strings the method takes
//   menu TITLE           chooses the main menu item of that title (or starting with it)
//   answer CODE          answers the front alert, sheet or modal window with that button code
//   close                closes the front window (answers it with 0)
//   register EMAIL SN    types an email and a serial into the open register window
//   help                 lists these, the menu items and the delegate's selectors
// Tests hand in lines with Post and read the printed lines through Output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.Host {

	public static class TextUI {
		static readonly object gate = new object ();

		// Every printed line, for tests.
		public static event Action<string> Output;

		// How Terminate ends the process: the C library's exit, as Cocoa's terminate: does, so no
		// managed finalizer runs at shutdown (tests may replace it).
		public static Action<int> Exit = exit;

		[DllImport ("libc")]
		static extern void exit (int status);

		// The UI's delegate (set by the Transface stand-in) and the open register window's form.
		internal static IntPtr UIDelegate;
		internal static Action<string, string> Register;

		internal static void Print (string line)
		{
			lock (gate) {
				Console.Out.WriteLine (line);
				Console.Out.Flush ();
			}
			Output?.Invoke (line);
		}

		// Runs one command line on the main thread, later.
		public static void Post (string line)
		{
			MainThread.Post (() => Execute (line));
		}

		internal static void ReadStdin ()
		{
			new Thread (() => {
				string line;
				while ((line = Console.In.ReadLine ()) != null)
					Post (line);
			}) { IsBackground = true, Name = "stdin" }.Start ();
		}

		static void Execute (string line)
		{
			var words = Regex.Matches (line, "\"([^\"]*)\"|(\\S+)").Cast<Match> ()
				.Select (m => m.Groups [1].Success ? m.Groups [1].Value : m.Value).ToList ();
			if (words.Count == 0)
				return;
			try {
				var front = NSWindow.Front;
				switch (words [0]) {
				case "help":
					Help ();
					break;
				case "menu":
					var title = line.Trim ().Substring (4).Trim ();
					var item = Items (NSApplication.SharedApplication.MainMenu)
						.OrderBy (i => string.Equals (i.Title, title, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
						.FirstOrDefault (i => i.Title.StartsWith (title, StringComparison.OrdinalIgnoreCase));
					if (item == null)
						Print ("no menu item " + Runtime.Format (title));
					else
						NSApplication.SharedApplication.Perform (item);
					break;
				case "answer":
				case "close":
					if (front == null)
						Print ("no window is open");
					else
						front.Answer (words [0] == "close" ? 0 : int.Parse (words [1]));
					break;
				case "register":
					if (Register == null || words.Count != 3)
						Print ("usage: register EMAIL SERIAL, with the register window open");
					else
						Register (words [1], words [2]);
					break;
				default:
					if (UIDelegate == IntPtr.Zero || !Runtime.RespondsTo (UIDelegate, words [0])) {
						Print ("unknown command " + Runtime.Format (words [0]) + " (help lists them)");
						break;
					}
					var result = Runtime.Send (UIDelegate, Selector.GetHandle (words [0]), words.Skip (1).ToArray<object> ());
					if (result != null)
						Print ("-> " + Runtime.Format (result));
					break;
				}
			} catch (Exception e) when (e is FormatException || e is ArgumentException || e is ObjCException || e is ArgumentOutOfRangeException) {
				Print ("error: " + e.Message);
			} catch (Exception e) {
				Console.Error.WriteLine ("Unhandled exception in " + Runtime.Format (line) + ": " + e);
			}
		}

		static IEnumerable<NSMenuItem> Items (NSMenu menu)
		{
			if (menu == null)
				yield break;
			foreach (var item in menu.ItemArray ()) {
				if (item.HasSubmenu)
					foreach (var sub in Items (item.Submenu))
						yield return sub;
				else if (!item.Hidden && item.Action != null)
					yield return item;
			}
		}

		static void Help ()
		{
			Print ("commands: SELECTOR ARG... | menu TITLE | answer CODE | close | register EMAIL SERIAL | help");
			Print ("menu items: " + string.Join (", ", Items (NSApplication.SharedApplication.MainMenu).Select (i => i.Title)));
			var d = Runtime.GetNSObject (UIDelegate);
			if (d != null)
				Print ("selectors: " + string.Join (" ", d.GetType ().GetMethods (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					.Select (m => m.GetBaseDefinition ().GetCustomAttribute<ExportAttribute> ()?.Selector)
					.Where (s => s != null && Runtime.RespondsTo (UIDelegate, s)).Distinct ()));
			var front = NSWindow.Front;
			if (front != null)
				Print ("front window: " + front.Name);
		}
	}
}
