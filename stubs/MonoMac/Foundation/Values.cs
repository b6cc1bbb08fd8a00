// Stands in for Foundation's value classes (NSString, NSNumber, NSArray, NSDictionary, NSData, NSUrl,
// NSDate, NSError) as the program uses them. NSData reads file: URLs only and reaches no network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MonoMac.Host;
using MonoMac.ObjCRuntime;

namespace MonoMac.Foundation {

	[Register ("NSString", true)]
	public class NSString : NSObject {
		readonly string value;

		public NSString (string str)
		{
			value = str ?? throw new ArgumentNullException ("str");
		}

		public static IntPtr CreateNative (string str)
		{
			return str == null ? IntPtr.Zero : new NSString (str).Handle;
		}

		public static void ReleaseNative (IntPtr handle)
		{
			Runtime.Release (handle);
		}

		public static string FromHandle (IntPtr handle)
		{
			return Runtime.GetNSObject (handle)?.ToString ();
		}

		public static explicit operator NSString (string str)
		{
			return str == null ? null : new NSString (str);
		}

		public static implicit operator string (NSString str)
		{
			return str?.value;
		}

		public override string Description {
			get { return value; }
		}

		public override bool Equals (object obj)
		{
			return obj is NSString s && s.value == value;
		}

		public override int GetHashCode ()
		{
			return value.GetHashCode ();
		}
	}

	[Register ("NSNumber", true)]
	public class NSNumber : NSObject {
		internal readonly object Value;

		public NSNumber (int value)
		{
			Value = value;
		}

		public NSNumber (bool value)
		{
			Value = value;
		}

		public NSNumber (double value)
		{
			Value = value;
		}

		public int IntValue {
			// Convert.ToInt32 rounds a double to the nearest integer (2.7 gives 3, 2.5 gives 2)
			// and throws on overflow, where NSNumber's intValue truncates (2.7 gives 2).
			get { return Convert.ToInt32 (Value); }
		}

		public string StringValue {
			get { return Value is bool b ? (b ? "1" : "0") : Convert.ToString (Value, CultureInfo.InvariantCulture); }
		}

		public override string Description {
			get { return StringValue; }
		}

		public override bool Equals (object obj)
		{
			return obj is NSNumber n && n.StringValue == StringValue;
		}

		public override int GetHashCode ()
		{
			return StringValue.GetHashCode ();
		}
	}

	[Register ("NSArray", true)]
	public class NSArray : NSObject {
		internal readonly List<NSObject> Items;

		internal NSArray (IEnumerable<NSObject> items)
		{
			Items = items.ToList ();
		}

		public uint Count {
			get { return (uint) Items.Count; }
		}

		public static T[] FromArray<T> (NSArray weakArray) where T : NSObject
		{
			return weakArray?.Items.Cast<T> ().ToArray ();
		}

		public override string Description {
			get { return "(" + string.Join (", ", Items) + ")"; }
		}
	}

	[Register ("NSMutableArray", true)]
	public class NSMutableArray : NSArray {
		public NSMutableArray () : base (new NSObject [0])
		{
		}

		public void Add (NSObject obj)
		{
			Items.Add (obj);
		}
	}

	[Register ("NSDictionary", true)]
	public class NSDictionary : NSObject {
		internal readonly Dictionary<NSObject, NSObject> Items;

		internal NSDictionary (Dictionary<NSObject, NSObject> items)
		{
			Items = items;
		}

		// initWithContentsOfFile: a property list file; none there gives an empty dictionary.
		public NSDictionary (string path)
		{
			Items = (Plist.Load (path) as NSDictionary)?.Items ?? new Dictionary<NSObject, NSObject> ();
		}

		public NSObject[] Keys {
			get { return Items.Keys.ToArray (); }
		}

		public NSObject ObjectForKey (NSObject key)
		{
			return key != null && Items.TryGetValue (key, out var value) ? value : null;
		}

		/// <summary>
		/// This is only objectForKey: here, while NSDictionary's valueForKey: strips a leading "@"
		/// and sends the rest to NSObject's valueForKey: instead.
		/// </summary>
		public NSObject ValueForKey (NSString key)
		{
			return ObjectForKey (key);
		}

		internal static NSDictionary FromPairs (params object[] keysAndValues)
		{
			var items = new Dictionary<NSObject, NSObject> ();
			for (int i = 0; i < keysAndValues.Length; i += 2)
				items [new NSString ((string) keysAndValues [i])] = FromObject (keysAndValues [i + 1]);
			return new NSDictionary (items);
		}

		public override string Description {
			get { return "{" + string.Join ("; ", Items.Select (kv => kv.Key + " = " + kv.Value)) + "}"; }
		}
	}

	[Register ("NSData", true)]
	public class NSData : NSObject {
		internal readonly byte[] Bytes;

		internal NSData (byte[] bytes)
		{
			Bytes = bytes;
		}

		public uint Length {
			get { return (uint) Bytes.Length; }
		}

		// dataWithContentsOfURL: only file: URLs are read; nothing goes out to a network.
		public static NSData FromUrl (NSUrl url)
		{
			if (url?.Uri == null || !url.Uri.IsFile) {
				TextUI.Print ("NSData dataWithContentsOfURL: " + url + " (no network: nil)");
				return null;
			}
			try {
				return new NSData (File.ReadAllBytes (url.Uri.LocalPath));
			} catch (IOException) {
				return null;
			} catch (UnauthorizedAccessException) {
				return null;
			}
		}

		/// <summary>
		/// auxiliaryFile is ignored, so the bytes go straight to the file. NSData with it set
		/// writes a temporary file first and then moves it into place.
		/// </summary>
		public bool Save (string file, bool auxiliaryFile, out NSError error)
		{
			error = null;
			try {
				File.WriteAllBytes (file, Bytes);
				return true;
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				error = new NSError (e.Message);
				return false;
			}
		}
	}

	[Register ("NSURL", true)]
	public class NSUrl : NSObject {
		readonly string url;

		public NSUrl (string urlString)
		{
			url = urlString;
			Uri.TryCreate (urlString, UriKind.Absolute, out var uri);
			Uri = uri;
		}

		internal Uri Uri { get; }

		public string AbsoluteString {
			get { return url; }
		}

		public override string Description {
			get { return url; }
		}
	}

	[Register ("NSDate", true)]
	public class NSDate : NSObject {
	}

	[Register ("NSError", true)]
	public class NSError : NSObject {
		internal NSError (string description)
		{
			LocalizedDescription = description;
		}

		public string LocalizedDescription { get; }

		public override string Description {
			get { return LocalizedDescription; }
		}
	}
}
