// Stands in for Foundation's NSBundle and NSUserDefaults. The main bundle is the folder of the
// program (the entry assembly), or $MONOMAC_BUNDLE: Info.plist there, resources in Resources/.
// The user defaults are kept in a property list file: $MONOMAC_DEFAULTS, or
// ~/.config/<CFBundleIdentifier>/defaults.plist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MonoMac.Foundation {

	[Register ("NSBundle", true)]
	public class NSBundle : NSObject {
		static NSBundle main;
		NSDictionary info;

		NSBundle (string path)
		{
			BundlePath = path;
		}

		public static NSBundle MainBundle {
			get {
				if (main == null) {
					var path = Environment.GetEnvironmentVariable ("MONOMAC_BUNDLE");
					if (string.IsNullOrEmpty (path))
						path = Path.GetDirectoryName ((Assembly.GetEntryAssembly () ?? typeof (NSBundle).Assembly).Location);
					main = new NSBundle (Path.GetFullPath (path));
				}
				return main;
			}
		}

		public string BundlePath { get; }

		public string ResourcePath {
			get { return Path.Combine (BundlePath, "Resources"); }
		}

		public NSDictionary InfoDictionary {
			get { return info ?? (info = new NSDictionary (Path.Combine (BundlePath, "Info.plist"))); }
		}

		public NSObject ObjectForInfoDictionary (string key)
		{
			return InfoDictionary.ObjectForKey (new NSString (key));
		}

		// No localization tables: the value given, or else the key itself.
		public string LocalizedString (string key, string value)
		{
			return string.IsNullOrEmpty (value) ? key : value;
		}

		public string PathForResource (string name, string ofType)
		{
			var path = Path.Combine (ResourcePath, string.IsNullOrEmpty (ofType) ? name : name + "." + ofType);
			// Looks only straight in Resources, while NSBundle's pathForResource:ofType: also
			// searches the localized .lproj folders.
			return File.Exists (path) || Directory.Exists (path) ? path : null;
		}
	}

	[Register ("NSUserDefaults", true)]
	public class NSUserDefaults : NSObject {
		static NSUserDefaults standard;
		readonly string path;
		/// <summary>
		/// Read from the file once, in the constructor. Unlike NSUserDefaults there are no
		/// argument, global or registered domains, so a key absent from this one file gives null.
		/// </summary>
		readonly NSDictionary values;

		NSUserDefaults (string path)
		{
			this.path = path;
			values = new NSDictionary (path);
		}

		public static NSUserDefaults StandardUserDefaults {
			get {
				lock (typeof (NSUserDefaults)) {
					if (standard == null) {
						var path = Environment.GetEnvironmentVariable ("MONOMAC_DEFAULTS");
						if (string.IsNullOrEmpty (path)) {
							var id = NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleIdentifier")?.ToString ()
								?? Path.GetFileNameWithoutExtension (NSBundle.MainBundle.BundlePath);
							var config = Environment.GetEnvironmentVariable ("XDG_CONFIG_HOME");
							if (string.IsNullOrEmpty (config))
								config = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), ".config");
							path = Path.Combine (config, id, "defaults.plist");
						}
						standard = new NSUserDefaults (path);
					}
					return standard;
				}
			}
		}

		public static void ResetStandardUserDefaults ()
		{
			lock (typeof (NSUserDefaults))
				standard = null;
		}

		public string StringForKey (string defaultName)
		{
			var value = values.ObjectForKey (new NSString (defaultName));
			return value is NSString || value is NSNumber ? value.ToString () : null;
		}

		public NSData DataForKey (string defaultName)
		{
			return values.ObjectForKey (new NSString (defaultName)) as NSData;
		}

		public void RemoveObject (string defaultName)
		{
			lock (values) {
				if (values.Items.Remove (new NSString (defaultName)))
					Plist.Save (path, values);
			}
		}
	}
}
