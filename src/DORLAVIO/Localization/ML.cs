using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DORLAVIO.Localization
{
    /// <summary>
    /// The program's texts by key, in the user's language. The texts are read once from
    /// Languages/&lt;culture&gt;.txt (else Languages/&lt;language&gt;.txt) beside the program, one
    /// "KEY=text" a line; a key with no text there gives the caller's default.
    /// </summary>
    public static class ML
    {
        /// <summary>
        /// Built on the first lookup and kept for the life of the process. There is no lock, so two
        /// first callers may each build a table, and the last one assigned stays.
        /// </summary>
        private static Dictionary<string, string> texts;

        public static string GetText(string key)
        {
            // The key is its own default, so an untranslated key shows up as the key itself.
            return GetText(key, key);
        }

        public static string GetText(string key, string defaultText)
        {
            string text;
            if (key != null && Texts.TryGetValue(key, out text))
                return text;
            return defaultText;
        }

        private static Dictionary<string, string> Texts
        {
            get
            {
                if (texts == null)
                {
                    Dictionary<string, string> table = new Dictionary<string, string>();
                    CultureInfo culture = CultureInfo.CurrentUICulture;
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
                    // The full culture name ("fr-CA") is tried first, then the language ("fr").
                    // Only the first file found is read.
                    foreach (string name in new string[] { culture.Name, culture.TwoLetterISOLanguageName })
                    {
                        string file = Path.Combine(dir, name + ".txt");
                        // An empty name, as with the invariant culture, would point at ".txt" and
                        // is skipped.
                        if (name.Length > 0 && File.Exists(file))
                        {
                            foreach (string line in File.ReadAllLines(file))
                            {
                                int i = line.IndexOf('=');
                                // A line with no '=' or starting with '=' is ignored. The text may
                                // itself hold '=', and a later line with the same key wins.
                                if (i > 0)
                                    table[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                            }
                            break;
                        }
                    }
                    // Stored even when no file was found, so the lookup is not retried.
                    texts = table;
                }
                return texts;
            }
        }
    }
}
