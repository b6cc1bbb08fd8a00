// Stand-in for Android's package parser (what `pm install` reads from an APK): the binary
// AndroidManifest.xml inside the APK's zip, for the package name, version code and name and the
// application label.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace StandInPhone
{
    class ApkInfo
    {
        public string Package, VersionName, Label;
        public int VersionCode;

        /// <summary>Reads the manifest of an APK file; null when it is no APK.</summary>
        public static ApkInfo Read(string apkFile)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(apkFile))
                {
                    // Only the manifest is read and no signature is checked, unlike Android's
                    // installer, which refuses an APK without valid signatures.
                    var entry = zip.GetEntry("AndroidManifest.xml");
                    if (entry == null) return null;
                    using (var s = entry.Open())
                    using (var ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        var info = Parse(ms.ToArray());
                        return info != null && !string.IsNullOrEmpty(info.Package) ? info : null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("apk " + apkFile + ": " + ex.Message);
                return null;
            }
        }

        static ApkInfo Parse(byte[] b)
        {
            if (BitConverter.ToUInt16(b, 0) != 0x0003) return null;
            var info = new ApkInfo();
            List<string> strings = new List<string>();
            int pos = BitConverter.ToUInt16(b, 2);
            while (pos + 8 <= b.Length)
            {
                int type = BitConverter.ToUInt16(b, pos);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (size <= 0) break;
                if (type == 0x0001) strings = StringPool(b, pos);
                else if (type == 0x0102)
                {
                    string name = Str(strings, BitConverter.ToInt32(b, pos + 20));
                    int attrStart = BitConverter.ToUInt16(b, pos + 24);
                    int attrSize = BitConverter.ToUInt16(b, pos + 26);
                    int attrCount = BitConverter.ToUInt16(b, pos + 28);
                    for (int i = 0; i < attrCount; i++)
                    {
                        int a = pos + 16 + attrStart + i * attrSize;
                        string attr = Str(strings, BitConverter.ToInt32(b, a + 4));
                        int raw = BitConverter.ToInt32(b, a + 8);
                        int dataType = b[a + 15];
                        int data = BitConverter.ToInt32(b, a + 16);
                        string value = raw >= 0 ? Str(strings, raw)
                            : dataType == 0x03 ? Str(strings, data)
                            : dataType == 0x01 ? "@" + data.ToString("x8")
                            : data.ToString();
                        if (name == "manifest")
                        {
                            if (attr == "package") info.Package = value;
                            else if (attr == "versionCode") int.TryParse(value, out info.VersionCode);
                            else if (attr == "versionName") info.VersionName = value;
                        }
                        else if (name == "application" && attr == "label") info.Label = value;
                    }
                }
                pos += size;
            }
            return info;
        }

        static string Str(List<string> strings, int i)
        {
            return i >= 0 && i < strings.Count ? strings[i] : null;
        }

        static List<string> StringPool(byte[] b, int chunk)
        {
            var list = new List<string>();
            int count = BitConverter.ToInt32(b, chunk + 8);
            int flags = BitConverter.ToInt32(b, chunk + 16);
            int stringsStart = BitConverter.ToInt32(b, chunk + 20);
            bool utf8 = (flags & 0x100) != 0;
            int headerSize = BitConverter.ToUInt16(b, chunk + 2);
            for (int i = 0; i < count; i++)
            {
                int p = chunk + stringsStart + BitConverter.ToInt32(b, chunk + headerSize + i * 4);
                if (utf8)
                {
                    int n = b[p++]; if ((n & 0x80) != 0) p++;
                    int len = b[p++]; if ((len & 0x80) != 0) len = ((len & 0x7f) << 8) | b[p++];
                    list.Add(Encoding.UTF8.GetString(b, p, len));
                }
                else
                {
                    int len = BitConverter.ToUInt16(b, p); p += 2;
                    if ((len & 0x8000) != 0) { len = ((len & 0x7fff) << 16) | BitConverter.ToUInt16(b, p); p += 2; }
                    list.Add(Encoding.Unicode.GetString(b, p, len * 2));
                }
            }
            return list;
        }
    }
}
