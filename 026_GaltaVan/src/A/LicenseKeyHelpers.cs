/*
 * Text helpers for license keys and e-mail addresses. NormalizeKey reduces a key to upper-case
 * letters and digits, and FormatKey builds on it to lay the key out in dash-separated groups over
 * indented lines. The rest validate e-mail syntax with a fixed regular expression and compare
 * strings after trimming, ignoring case.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace A
{
    static class LicenseKeyHelpers
    {
        #region Constants

        public const int KeyDataLength = 10;
        public const int GroupLength = 1 * 8;
        public const int LineCount = 4;

        #endregion Constants
        private static Regex EmailRegex = new Regex(@"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$");

        /// <summary>
        /// Example: a 16-character key with groupLength 4, lineCount 2 and indent 2 gives
        /// charsPerLine 8. At l=4 a dash is added, and at l=8 a dash plus a line break are added,
        /// giving "  AAAA-BBBB-" then "  CCCC-DDDD". The dash stays at the end of the broken line.
        /// lineCount must be nonzero, because it is the divisor for charsPerLine.
        /// </summary>
        public static string FormatKey(string key, int groupLength, int lineCount, int indent, string newLine)
        {
            string normalized = NormalizeKey(key);
            int lineLength = 0;
            int charsPerLine = normalized.Length / lineCount;
            StringBuilder sb = new StringBuilder();
            sb.Append(' ', indent);
            for (var l = 0; l < normalized.Length; l++)
            {
                if (l > 0 && l % groupLength == 0)
                {
                    sb.Append("-");
                    if (lineLength >= charsPerLine)
                    {
                        sb.Append(newLine);
                        sb.Append(' ', indent);
                        lineLength = 0;
                    }
                }
                sb.Append(normalized[l]);
                lineLength++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// With lineCount 1, charsPerLine equals the key length, which lineLength never reaches at
        /// a group boundary, so the result is a single unindented line.
        /// </summary>
        public static string FormatKey(string key, int groupLength)
        {
            return FormatKey(key, groupLength, 1, 0, Environment.NewLine);
        }

        /// <summary>
        /// Null gives "". Otherwise it keeps only letters and digits in invariant upper case, so
        /// "ab-12 cd" becomes "AB12CD".
        /// </summary>
        public static string NormalizeKey(string key)
        {
            if (key == null)
                return "";

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < key.Length; i++)
            {
                char c = key[i];
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(char.ToUpperInvariant(c));
                }
            }

            return sb.ToString();
        }

        public static bool IsValidEmail(string email)
        {
            return EmailRegex.Match(email).Success;
        }

        /// <summary>
        /// Null and whitespace-only inputs both become "", so null matches "  ". Comparison uses
        /// the invariant culture, ignoring case.
        /// </summary>
        internal static bool MatchesIgnoreCase(string input, string pattern)
        {
            string inp = input != null ? input.Trim() : "";
            string pat = pattern != null ? pattern.Trim() : "";

            return string.Compare(inp, pat, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
