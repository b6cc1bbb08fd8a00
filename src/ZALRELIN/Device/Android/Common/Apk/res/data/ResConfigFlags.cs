/*
 * Turns the bytes of one ResTable_config into the qualifier suffix of a res/ folder name. It
 * decodes once in the constructor and keeps the result for getQualifiers and ToString. Language
 * and country are unpacked first because build reads them while it appends qualifiers in a fixed
 * order, each only when its field is non-zero. Every read goes through u8 and u16, which return 0
 * past the end of the array, so a short configuration simply lacks the later qualifiers.
 */
using System.Text;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// 资源配置标志: one ResTable_config, shown as the qualifiers of a res/ folder name
    /// (-fr-rCA, -hdpi-v4...). The default configuration has an empty qualifier string.
    /// </summary>
    public class ResConfigFlags
    {
        /// <summary>
        /// Language and country letters, empty when the configuration names none.
        /// </summary>
        public readonly char[] language;
        public readonly char[] country;

        private readonly string mQualifiers;

        /// <summary>
        /// Reads the configuration from its bytes, the size field included. Fields past the
        /// recorded size (older tables) count as zero.
        /// </summary>
        internal ResConfigFlags(byte[] c)
        {
            language = unpack(c, 8, 'a');
            country = unpack(c, 10, '0');
            mQualifiers = build(c);
        }

        public string getQualifiers()
        {
            return mQualifiers;
        }

        public override string ToString()
        {
            return mQualifiers;
        }

        private static int u8(byte[] c, int o)
        {
            // Reading past the end gives 0, the value every qualifier treats as unset; a 28-byte
            // config yields 0 for the screen layout byte at offset 28.
            return o < c.Length ? c[o] : 0;
        }

        private static int u16(byte[] c, int o)
        {
            return u8(c, o) | (u8(c, o + 1) << 8);
        }

        /// <summary>
        /// Two letters as they are, or three letters packed into 5 bits each when the high bit is set.
        /// </summary>
        private static char[] unpack(byte[] c, int o, char first)
        {
            // Example: b0=0x84 and b1=0x21 set the high bit, and with first='a' the three 5-bit
            // fields are 1, 1 and 1, giving 'b','b','b'. A zero first byte means no code at all.
            int b0 = u8(c, o), b1 = u8(c, o + 1);
            if (b0 == 0)
            {
                return new char[0];
            }
            if ((b0 & 0x80) == 0)
            {
                return new char[] { (char)b0, (char)b1 };
            }
            return new char[] { (char)(first + (b1 & 0x1f)),
                (char)(first + ((b1 & 0xe0) >> 5) + ((b0 & 0x03) << 3)), (char)(first + ((b0 & 0x7c) >> 2)) };
        }

        private static string ascii(byte[] c, int o, int n)
        {
            StringBuilder sb = new StringBuilder();
            // Stops after n bytes or at the first zero byte, so a script that fills all 4 bytes
            // needs no terminator.
            for (int i = o; i < o + n && u8(c, i) != 0; i++)
            {
                sb.Append((char)c[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The name of a field's value from a table indexed by value, or null for 0 or unknown.
        /// </summary>
        private static string pick(int v, params string[] names)
        {
            // Index 0 never yields a name, so a zero field adds nothing; values past the table,
            // such as 3 for a table of two names, are dropped as well.
            return v > 0 && v < names.Length ? names[v] : null;
        }

        private string build(byte[] c)
        {
            StringBuilder sb = new StringBuilder();
            // Qualifiers follow this fixed order, mcc and mnc first and the SDK version last;
            // French, Canada, density 240 and SDK 4 give -fr-rCA-hdpi-v4.
            int mcc = u16(c, 4), mnc = u16(c, 6);
            if (mcc != 0) sb.Append("-mcc").Append(mcc);
            if (mnc != 0) sb.Append("-mnc").Append(mnc);
            string script = ascii(c, 36, 4), variant = ascii(c, 40, 8);
            // A script or variant switches to the -b+ form, which joins language, script, country
            // and variant with '+' (for example -b+sr+Latn); otherwise the -ll-rCC form is used.
            if (script.Length > 0 || variant.Length > 0)
            {
                sb.Append("-b+").Append(language);
                if (script.Length > 0) sb.Append('+').Append(script);
                if (country.Length > 0) sb.Append('+').Append(country);
                if (variant.Length > 0) sb.Append('+').Append(variant);
            }
            else if (language.Length > 0)
            {
                sb.Append('-').Append(language);
                if (country.Length > 0) sb.Append("-r").Append(country);
            }
            int layout = u8(c, 28), ui = u8(c, 29), sw = u16(c, 30), w = u16(c, 32), h = u16(c, 34);
            // Byte 28 holds layout direction in bits 6-7, long in bits 4-5 and size in bits 0-3;
            // 0x42 gives -ldltr and -normal but no long qualifier.
            add(sb, pick((layout & 0xc0) >> 6, null, "ldltr", "ldrtl"));
            if (sw != 0) sb.Append("-sw").Append(sw).Append("dp");
            if (w != 0) sb.Append("-w").Append(w).Append("dp");
            if (h != 0) sb.Append("-h").Append(h).Append("dp");
            add(sb, pick(layout & 0x0f, null, "small", "normal", "large", "xlarge"));
            add(sb, pick((layout & 0x30) >> 4, null, "notlong", "long"));
            add(sb, pick(u8(c, 48) & 0x03, null, "notround", "round"));
            int color = u8(c, 49);
            add(sb, pick(color & 0x03, null, "nowidecg", "widecg"));
            add(sb, pick((color & 0x0c) >> 2, null, "lowdr", "highdr"));
            add(sb, pick(u8(c, 12), null, "port", "land", "square"));
            add(sb, pick(ui & 0x0f, null, null, "desk", "car", "television", "appliance", "watch", "vrheadset"));
            add(sb, pick((ui & 0x30) >> 4, null, "notnight", "night"));
            int density = u16(c, 14);
            // Known densities use their names, 0xfffe and 0xffff mean any and none, and any other
            // non-zero value is printed as a number, so 400 gives -400dpi.
            switch (density)
            {
                case 0: break;
                case 120: sb.Append("-ldpi"); break;
                case 160: sb.Append("-mdpi"); break;
                case 213: sb.Append("-tvdpi"); break;
                case 240: sb.Append("-hdpi"); break;
                case 320: sb.Append("-xhdpi"); break;
                case 480: sb.Append("-xxhdpi"); break;
                case 640: sb.Append("-xxxhdpi"); break;
                case 0xfffe: sb.Append("-anydpi"); break;
                case 0xffff: sb.Append("-nodpi"); break;
                default: sb.Append('-').Append(density).Append("dpi"); break;
            }
            int input = u8(c, 18);
            add(sb, pick(u8(c, 13), null, "notouch", "stylus", "finger"));
            add(sb, pick(input & 0x03, null, "keysexposed", "keyshidden", "keyssoft"));
            add(sb, pick(u8(c, 16), null, "nokeys", "qwerty", "12key"));
            add(sb, pick((input & 0x0c) >> 2, null, "navexposed", "navhidden"));
            add(sb, pick(u8(c, 17), null, "nonav", "dpad", "trackball", "wheel"));
            int sw2 = u16(c, 20), sh2 = u16(c, 22);
            // Written as WxH when either side is set, so a lone width of 800 prints -800x0.
            if (sw2 != 0 || sh2 != 0) sb.Append('-').Append(sw2).Append('x').Append(sh2);
            int sdk = u16(c, 24);
            if (sdk != 0) sb.Append("-v").Append(sdk);
            return sb.ToString();
        }

        private static void add(StringBuilder sb, string qualifier)
        {
            if (qualifier != null) sb.Append('-').Append(qualifier);
        }
    }
}
