// Stands in for the Mac's main thread and its run loop (NSRunLoop), NSThread, NSNotification /
// NSNotificationCenter and NSFileManager. The main thread serves one queue: InvokeOnMainThread,
// BeginInvokeOnMainThread, PerformSelector and the typed command lines all go through it, and every
// modal loop keeps serving it. Without NSApplication.Init/Main a background thread becomes the main
// thread the first time one is needed (as in tests).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace MonoMac.Foundation {

	static class MainThread {
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		static Thread thread;

		public static bool IsCurrent {
			get { return Thread.CurrentThread == thread; }
		}

		// NSApplication.Init: the calling thread is the main thread.
		public static void Adopt ()
		{
			lock (queue)
				thread = Thread.CurrentThread;
		}

		static void Ensure ()
		{
			lock (queue) {
				if (thread != null)
					return;
				thread = new Thread (() => RunUntil (() => false)) { IsBackground = true, Name = "main" };
				thread.Start ();
			}
		}

		public static void Post (Action action)
		{
			Ensure ();
			queue.Add (action);
		}

		public static void Invoke (Action action)
		{
			if (IsCurrent) {
				action ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try {
						action ();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set ();
					}
				});
				done.Wait ();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture (error).Throw ();
		}

		// The run loop: serves the queue until done() holds.
		public static void RunUntil (Func<bool> done)
		{
			while (!done ()) {
				if (!queue.TryTake (out var action, 50))
					continue;
				try {
					action ();
				} catch (Exception e) {
					Console.Error.WriteLine ("Unhandled exception on the main thread: " + e);
				}
			}
		}
	}

	[Register ("NSThread", true)]
	public class NSThread : NSObject {
		public static readonly NSThread MainThread = new NSThread ();
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		Thread thread;

		internal void Perform (Action action, bool wait)
		{
			lock (queue) {
				if (thread == null) {
					thread = new Thread (() => {
						foreach (var a in queue.GetConsumingEnumerable ())
							a ();
					}) { IsBackground = true, Name = "NSThread" };
					thread.Start ();
				}
			}
			if (!wait) {
				queue.Add (() => Run (action));
				return;
			}
			using (var done = new ManualResetEventSlim ()) {
				queue.Add (() => { Run (action); done.Set (); });
				done.Wait ();
			}
		}

		static void Run (Action action)
		{
			try {
				action ();
			} catch (Exception e) {
				Console.Error.WriteLine ("Unhandled exception on a thread: " + e);
			}
		}
	}

	[Register ("NSNotification", true)]
	public class NSNotification : NSObject {
		internal NSNotification (string name, NSObject obj)
		{
			Name = name;
			Object = obj;
		}

		public string Name { get; }
		public NSObject Object { get; }
	}

	[Register ("NSNotificationCenter", true)]
	public class NSNotificationCenter : NSObject {
		public static readonly NSNotificationCenter DefaultCenter = new NSNotificationCenter ();

		// No stand-in posts a notification the program observes (the licence manager never
		// changes the registration), so an observer is only taken.
		public NSObject AddObserver (string aName, Action<NSNotification> notify)
		{
			return this;
		}
	}

	[Register ("NSFileManager", true)]
	public class NSFileManager : NSObject {
		public static readonly NSFileManager DefaultManager = new NSFileManager ();

		public bool FileExists (string path)
		{
			return File.Exists (path) || Directory.Exists (path);
		}

		public bool CreateDirectory (string path, bool createIntermediates, NSDictionary attributes)
		{
			if (!createIntermediates && !Directory.Exists (Path.GetDirectoryName (path)))
				return false;
			return Try (() => Directory.CreateDirectory (path), out _);
		}

		// removeItemAtPath:error: a file, or a folder with all it holds.
		public bool Remove (string path, out NSError error)
		{
			return Try (() => {
				if (Directory.Exists (path))
					Directory.Delete (path, true);
				else if (File.Exists (path))
					File.Delete (path);
				else
					throw new IOException ("No such file: " + path);
			}, out error);
		}

		// copyItemAtPath:toPath:error: fails when the destination exists or its folder does not.
		public bool Copy (string srcPath, string dstPath, out NSError error)
		{
			return Try (() => {
				if (File.Exists (dstPath) || Directory.Exists (dstPath))
					throw new IOException ("The destination exists: " + dstPath);
				CopyItem (srcPath, dstPath);
			}, out error);
		}

		static void CopyItem (string src, string dst)
		{
			if (!Directory.Exists (src)) {
				File.Copy (src, dst);
				return;
			}
			Directory.CreateDirectory (dst);
			foreach (var entry in Directory.GetFileSystemEntries (src))
				CopyItem (entry, Path.Combine (dst, Path.GetFileName (entry)));
		}

		static bool Try (Action action, out NSError error)
		{
			error = null;
			try {
				action ();
				return true;
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) {
				error = new NSError (e.Message);
				return false;
			}
		}
	}
}
