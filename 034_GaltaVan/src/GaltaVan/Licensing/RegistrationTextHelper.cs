/*
 * Text helpers for registration strings. Normalize keeps only letters and digits and upper-cases
 * them, and FormatInChunks lays a normalized string out in dash-separated groups with optional
 * line breaks and indent. IsValidEmail tests an address against one fixed pattern, and
 * EqualsIgnoreCase compares trimmed strings, treating null as empty.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GaltaVan.Licensing
{
    internal static class RegistrationTextHelper
    {
        public const int ProductCountDefaultChunkSize = 10;
        public const int ChunkSizeDoubleLine = 8;
        public const int ChunkSize = 4;
        static Regex EmailExpr = new Regex(@"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$");

        public static string FormatInChunks(string toFormat, int chunkSize, int breakEveryChunks, int indent, string breakText)
        {
            // Dividing into chunks makes registration keys more readable.
            string s = Normalize(toFormat);

            int currentBreakChunks = 0;
            // Counts characters, not chunks: a break is added at the next chunk boundary once this
            // many characters have passed since the last break. With breakEveryChunks 1 it equals
            // the length, so no break ever fires. A value of 0 here, or a chunkSize of 0, throws
            // DivideByZeroException.
            int breakAtChunks = s.Length / breakEveryChunks;

            StringBuilder sb = new StringBuilder();
            sb.Append(' ', indent);

            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && i % chunkSize == 0)
                {
                    // The dash comes before the break text, so a wrapped line ends with '-'. For
                    // example, "ABCDEFGHIJ" with chunk 4 and breakEveryChunks 2 gives a limit of
                    // 5, producing "ABCD-EFGH-", a break, the indent and then "IJ".
                    sb.Append('-');
                    if (currentBreakChunks >= breakAtChunks)
                    {
                        sb.Append(breakText);
                        sb.Append(' ', indent);
                        currentBreakChunks = 0;
                    }
                }
                sb.Append(s[i]);
                currentBreakChunks++;
            }
            return sb.ToString();
        }

        public static string FormatInChunks(string toFormat, int chunkSize)
        {
            // Uses one break group and no indent, so the result is a single line such as
            // "ABCD-EFGH-IJ".
            return FormatInChunks(toFormat, chunkSize, 1, 0, Environment.NewLine);
        }

        public static string Normalize(string c)
        {
            if (c == null)
                return "";

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < c.Length; i++)
            {
                if (Char.IsLetterOrDigit(c[i]))
                    sb.Append(Char.ToUpperInvariant(c[i]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Regex.Match throws ArgumentNullException for a null address. The pattern requires a
        /// letter first, a letter or digit before '@', and a final dot followed by letters.
        /// </summary>
        public static bool IsValidEmail(string c)
        {
            return EmailExpr.Match(c).Success;
        }

        internal static bool EqualsIgnoreCase(string s1, string s2)
        {
            var s1Trimmed = s1?.Trim() ?? "";
            var s2Trimmed = s2?.Trim() ?? "";
            // Uses invariant-culture case folding, so the result does not depend on the current
            // thread culture.
            return string.Compare(s1Trimmed, s2Trimmed, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
