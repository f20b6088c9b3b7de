/*
 * Builds a 32-bit hash of a string by folding each UTF-16 character into a running value.
 */
namespace NetMemProfiler.Core.Utilities
{
    internal sealed class StringHashHelper
    {
        internal static uint ComputeHash(string text)
        {
            uint hash = 0;
            // Null gives 0, while an empty string gives the nonzero starting value.
            if (text != null)
            {
                hash = 0x811c9dc5;
                for (int index = 0; index < text.Length; index++)
                {
                    hash = (text[index] ^ hash) * 0x1000193;
                }
            }
            return hash;
        }
    }
}
