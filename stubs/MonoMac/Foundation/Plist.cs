// Stands in for Foundation's property list reader and writer (XML form): dict, array, string,
// integer, real, true, false, data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MonoMac.Foundation {

	static class Plist {
		public static NSObject Load (string path)
		{
			if (path == null || !File.Exists (path))
				return null;
			try {
				var root = XDocument.Load (path).Root;
				var first = root?.Name == "plist" ? root.Elements ().FirstOrDefault () : root;
				return first == null ? null : Read (first);
			} catch (XmlException) {
				return null;
			}
		}

		static NSObject Read (XElement e)
		{
			switch (e.Name.LocalName) {
			case "dict":
				var items = new Dictionary<NSObject, NSObject> ();
				var children = e.Elements ().ToList ();
				for (int i = 0; i + 1 < children.Count; i += 2)
					items [new NSString (children [i].Value)] = Read (children [i + 1]);
				return new NSDictionary (items);
			case "array":
				return new NSArray (e.Elements ().Select (Read));
			case "integer":
				// An integer outside the int range throws OverflowException here, where property
				// lists hold 64-bit integers.
				return new NSNumber (int.Parse (e.Value.Trim (), CultureInfo.InvariantCulture));
			case "real":
				return new NSNumber (double.Parse (e.Value.Trim (), CultureInfo.InvariantCulture));
			case "true":
				return new NSNumber (true);
			case "false":
				return new NSNumber (false);
			case "data":
				return new NSData (Convert.FromBase64String (e.Value.Trim ()));
			default:
				// Any other element, date included, becomes an NSString, where Foundation reads a
				// date as NSDate.
				return new NSString (e.Value);
			}
		}

		public static void Save (string path, NSDictionary dict)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (Path.GetFullPath (path)));
			new XDocument (new XElement ("plist", new XAttribute ("version", "1.0"), Write (dict))).Save (path);
		}

		static XElement Write (NSObject o)
		{
			switch (o) {
			case NSDictionary d:
				return new XElement ("dict", d.Items.SelectMany (kv => new[] { new XElement ("key", kv.Key.ToString ()), Write (kv.Value) }));
			case NSArray a:
				return new XElement ("array", a.Items.Select (Write));
			case NSData data:
				return new XElement ("data", Convert.ToBase64String (data.Bytes));
			case NSNumber n when n.Value is bool b:
				return new XElement (b ? "true" : "false");
			case NSNumber n:
				return new XElement (n.Value is int ? "integer" : "real", n.StringValue);
			default:
				return new XElement ("string", o?.ToString ());
			}
		}
	}
}
