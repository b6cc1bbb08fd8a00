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
    }
}
