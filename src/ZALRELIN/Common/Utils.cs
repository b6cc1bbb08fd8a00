using System;

namespace ZALRELIN.Common
{
    public static class Utils
    {
        /// <summary>
        /// True when a path may not reach a program's command line intact: it holds a character
        /// outside ASCII or a double quote (which would end the quoted argument).
        /// </summary>
        public static bool CheckFileNameHasRisk(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            foreach (char c in path)
            {
                if (c > 127 || c == '"')
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when both arrays hold the same strings, in any order; two nulls are equal.
        /// </summary>
        public static bool StringArrayEquals(string[] a, string[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            string[] x = (string[])a.Clone();
            string[] y = (string[])b.Clone();
            Array.Sort(x, StringComparer.Ordinal);
            Array.Sort(y, StringComparer.Ordinal);
            for (int i = 0; i < x.Length; i++)
            {
                if (!string.Equals(x[i], y[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The band of width step that value falls in, for the statistics: 37 in steps of 10
        /// gives "30-39".
        /// </summary>
        public static string FormatNumbersRegion(long value, int step)
        {
            long start = value / step * step;
            return string.Format("{0}-{1}", start, start + step - 1);
        }

        /// <summary>
        /// A text made fit for a statistics value: trimmed, with each character other than a
        /// letter, a digit, '.', '-' or '_' replaced by '_'.
        /// </summary>
        public static string ProcessCBSData(string data)
        {
            char[] chars = (data ?? string.Empty).Trim().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (!char.IsLetterOrDigit(chars[i]) && chars[i] != '.' && chars[i] != '-' && chars[i] != '_')
                    chars[i] = '_';
            }
            return new string(chars);
        }
    }
}
