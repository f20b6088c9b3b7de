/*
 * Fixed parameters matching the bzip2 format's block, Huffman-table and selector limits, plus a
 * helper that allocates a jagged array whose rows all have the same length.
 */
namespace A
{
    internal static class BZip2Constants
    {
        public static readonly int BaseBlockSize = 100000;
        public static readonly int MinBlockSize = 1;
        public static readonly int MaxBlockSize = 9;
        public static readonly int MaxAlphaSize = 258;
        public static readonly int MaxCodeLength = 0x17;
        public static readonly char RunA = '\0';
        public static readonly char RunB = '\x0001';
        public static readonly int GroupCount = 6;
        public static readonly int GroupSize = 50;
        public static readonly int IterationCount = 4;
        /// <summary>
        /// Evaluates to 2 + 900000 / 50 = 18002: one selector per 50-symbol group in 900000 symbols
        /// (9 × BaseBlockSize), plus 2.
        /// </summary>
        public static readonly int MaxSelectors = (2 + (900000 / GroupSize));
        public static readonly int OvershootBytes = 20;
        internal static readonly int QuickSortStackSize = 1000;

        internal static T[][] InitRectangularArray<T>(int rows, int columns)
        {
            // Each row is allocated as its own array; rows = 0 returns an empty outer array.
            T[][] result = new T[rows][];
            for (int i = 0; i < rows; i++)
            {
                result[i] = new T[columns];
            }
            return result;
        }
    }
}
