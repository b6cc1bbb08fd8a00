/*
 * Compares phone numbers in two modes. The strict mode drops every character that is neither
 * dialable nor a pause or wait mark, then compares what remains. The loose mode walks both numbers
 * backwards from the last character before any pause or wait mark, passing over separators and
 * counting matching characters, with 'N' matching anything. After at least seven matches, the
 * unmatched heads must both be empty or both be international prefixes, or one must be a trunk "0"
 * and the other an international prefix with a country code. The three prefix matchers are small
 * state machines that skip separators.
 */
namespace ZALRELIN.Common
{
    /// <summary>
    /// Phone number comparison as Android's PhoneNumberUtils does it.
    /// </summary>
    public static class PhoneNumberUtils
    {
        private const int MinMatch = 7;
        private const char Pause = ',';
        private const char Wait = ';';
        private const char Wild = 'N';

        /// <summary>
        /// Loosely (strict false): the numbers match from their ends on at least 7 dialable
        /// digits, separators ignored, and what remains is only an international or trunk prefix
        /// ("+1 650 555 1234" equals "6505551234"). Strictly: every dialable character matches.
        /// </summary>
        public static bool compare(string a, string b, bool useStrictComparation)
        {
            return useStrictComparation ? compareStrictly(a, b) : compareLoosely(a, b);
        }

        private static bool compareStrictly(string a, string b)
        {
            if (a == null || b == null)
                return a == b;
            return StripSeparators(a) == StripSeparators(b);
        }

        private static string StripSeparators(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
                if (IsNonSeparator(c))
                    sb.Append(c);
            return sb.ToString();
        }

        private static bool compareLoosely(string a, string b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length == 0 || b.Length == 0)
                return false;

            // Each walk starts just before any pause or wait mark, so post-dial digits never take
            // part.
            int ia = IndexOfLastNetworkChar(a);
            int ib = IndexOfLastNetworkChar(b);
            int matched = 0;
            int nonDialableA = 0, nonDialableB = 0;

            while (ia >= 0 && ib >= 0)
            {
                bool skip = false;
                char ca = a[ia];
                if (!IsDialable(ca))
                {
                    ia--;
                    skip = true;
                    nonDialableA++;
                }
                char cb = b[ib];
                // Both sides are checked on each pass, and only a side holding a separator steps
                // back, so the digits line up again on the next pass.
                if (!IsDialable(cb))
                {
                    ib--;
                    skip = true;
                    nonDialableB++;
                }
                if (!skip)
                {
                    // A mismatch ends the walk, leaving ia and ib on the first unmatched
                    // characters.
                    if (cb != ca && ca != Wild && cb != Wild)
                        break;
                    ia--;
                    ib--;
                    matched++;
                }
            }

            // With fewer than seven matches, "911" equals "911" (3 matched, both lengths 3), but
            // "911" does not equal "1911", because b's length of 4 is not 3.
            if (matched < MinMatch)
            {
                // Short numbers match only when all their dialable characters matched.
                int lenA = a.Length - nonDialableA;
                int lenB = b.Length - nonDialableB;
                return lenA == lenB && lenA == matched;
            }

            // One number was used up after seven or more matches, so the other's extra head is
            // accepted: "5551234" equals "6505551234".
            if (ia < 0 || ib < 0)
                return true;

            // ia + 1 is the length of a's unmatched head. For "+446505551234" against
            // "00446505551234", the heads are "+" and "00", and both are international prefixes.
            if (MatchIntlPrefix(a, ia + 1) && MatchIntlPrefix(b, ib + 1))
                return true;
            // For "06505551234" against "+16505551234", the heads are "0" and "+1": a trunk prefix
            // against an international prefix with country code 1.
            if (MatchTrunkPrefix(a, ia + 1) && MatchIntlPrefixAndCC(b, ib + 1))
                return true;
            if (MatchTrunkPrefix(b, ib + 1) && MatchIntlPrefixAndCC(a, ia + 1))
                return true;
            return false;
        }

        private static int IndexOfLastNetworkChar(string a)
        {
            int pIndex = a.IndexOf(Pause);
            int wIndex = a.IndexOf(Wait);
            // The earlier of the two marks wins, and -1 means neither is present.
            int trimIndex = pIndex < 0 ? wIndex : (wIndex < 0 ? pIndex : System.Math.Min(pIndex, wIndex));
            // A number that begins with a mark gives -1, so the walk never runs and the
            // short-number rule decides.
            return trimIndex < 0 ? a.Length - 1 : trimIndex - 1;
        }

        private static bool IsDialable(char c)
        {
            return (c >= '0' && c <= '9') || c == '*' || c == '#' || c == '+' || c == Wild;
        }

        private static bool IsNonSeparator(char c)
        {
            // Strict comparison keeps pause and wait marks, so "555,1" and "5551" differ strictly.
            return IsDialable(c) || c == Wait || c == Pause;
        }

        /// <summary>
        /// "+", "00" or "011", separators aside.
        /// </summary>
        private static bool MatchIntlPrefix(string a, int len)
        {
            // States: 0 is the start, 1 follows "+", 2 follows "0", 3 follows "00", 4 follows "01"
            // and 5 follows "011". A further dialable character after a complete prefix fails.
            int state = 0;
            for (int i = 0; i < len; i++)
            {
                char c = a[i];
                switch (state)
                {
                    case 0:
                        if (c == '+') state = 1;
                        else if (c == '0') state = 2;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    case 2:
                        if (c == '0') state = 3;
                        else if (c == '1') state = 4;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    case 4:
                        if (c == '1') state = 5;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    default:
                        if (IsNonSeparator(c)) return false;
                        break;
                }
            }
            // "01" alone stops in state 4 and is rejected.
            return state == 1 || state == 3 || state == 5;
        }

        /// <summary>
        /// An international prefix followed by a country code of one to three digits.
        /// </summary>
        private static bool MatchIntlPrefixAndCC(string a, int len)
        {
            int state = 0;
            for (int i = 0; i < len; i++)
            {
                char c = a[i];
                switch (state)
                {
                    case 0:
                        if (c == '+') state = 1;
                        else if (c == '0') state = 2;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    case 2:
                        if (c == '0') state = 3;
                        else if (c == '1') state = 4;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    case 4:
                        if (c == '1') state = 5;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    case 1:
                    case 3:
                    case 5:
                        // States 6, 7 and 8 count one, two and three country-code digits. A fourth
                        // digit falls to the default case and fails, so "011 44" ends in state 7
                        // and passes.
                        if (c >= '0' && c <= '9') state = 6;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    case 6:
                    case 7:
                        if (c >= '0' && c <= '9') state++;
                        else if (IsNonSeparator(c)) return false;
                        break;
                    default:
                        if (IsNonSeparator(c)) return false;
                        break;
                }
            }
            return state == 6 || state == 7 || state == 8;
        }

        /// <summary>
        /// A single "0", separators aside.
        /// </summary>
        private static bool MatchTrunkPrefix(string a, int len)
        {
            bool found = false;
            for (int i = 0; i < len; i++)
            {
                char c = a[i];
                // A second "0" is itself a non-separator, so "00" is not a trunk prefix.
                if (c == '0' && !found) found = true;
                else if (IsNonSeparator(c)) return false;
            }
            return found;
        }
    }
}
