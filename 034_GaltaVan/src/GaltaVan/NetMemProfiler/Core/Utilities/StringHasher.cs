/*
 * Computes the 32-bit FNV-1a hash of a string's UTF-16 code units; null yields 0.
 */
namespace GaltaVan.NetMemProfiler.Core.Utilities
{
    internal sealed class StringHasher
    {
        internal static uint ComputeFnvHash(string text)
        {
            uint hash = 0u;
            if (text != null)
            {
                hash = 2166136261u;
                for (int i = 0; i < text.Length; i++)
                {
                    // Each char is XORed in before the multiply, which wraps modulo 2^32; empty
                    // text returns 2166136261.
                    hash = ((uint)text[i] ^ hash) * 16777619u;
                }
            }

            return hash;
        }
    }
}
