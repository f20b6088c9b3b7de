/*
 * Formats and compares user-entered text. Input is reduced to upper-case letters and digits, cut
 * into dash-separated chunks and wrapped over lines. Names and email addresses are compared or
 * checked by fixed rules.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace GaltaVan.NetMemProfiler {
    internal static class MemProfilerStrings {
        public const int cMaxChunksOn1Line = 10;
        public const int cCharsInName = 8;
        public const int cCharsInEmail = 4;

        public static string ChunkString(string input, int charInEachChunk, int chunksOnEachLine, int indent, string lineBreak) {
            string output = MemProfilerStrings.Normalize(input);
            int currPos = 0;
            // limit is counted in characters, not chunks. For "ABCDEFGHIJKL" with chunks of 2 and
            // chunksOnEachLine 3, limit is 4, which gives the lines "AB-CD-", "EF-GH-" and
            // "IJ-KL", each dash staying before its break. A zero chunksOnEachLine throws
            // DivideByZeroException.
            int limit = output.Length / chunksOnEachLine;
            StringBuilder sb = new StringBuilder();
            sb.Append(' ', indent);

            for (int i = 0; i < output.Length; i++) {
                if (i > 0 && i % charInEachChunk == 0) {
                    sb.Append('-');
                    if (currPos >= limit) {
                        sb.Append(lineBreak);
                        sb.Append(' ', indent);
                        currPos = 0;
                    }
                }

                sb.Append(output[i]);
                currPos++;
            }
            return sb.ToString();
        }

        public static string ChunkString(string input, int charInEachChunk) {
            // With chunksOnEachLine set to 1, the limit is the full length, which currPos never
            // reaches at a dash, so the result stays on one line.
            return ChunkString(input, charInEachChunk, 1, 0, Environment.NewLine);
        }

        public static string Normalize(string input) {
            if (input == null) return "";
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < input.Length; i++) {
                char c = input[i];
                if (char.IsLetterOrDigit(c))
                    sb.Append(char.ToUpperInvariant(c));
            }
            return sb.ToString();
        }

        public static bool IsValidEmail(string email) {
            return validEmail.Match(email).Success;
        }

        internal static bool Compare(string s1, string s2) {
            // Null counts as empty and outer spaces are ignored, so null and "  " compare equal.
            string ss1 = s1 == null ? "" : s1.Trim();
            string ss2 = s2 == null ? "" : s2.Trim();

            return string.Compare(ss1, ss2, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        private static Regex validEmail = new Regex(@"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$");
    }
}
