/*
 * Computes the 32-bit FNV-1a hash of a string's UTF-16 chars, and returns 0 for null.
 */
namespace NetMemProfiler.Core.Common.Util
{
    internal sealed class BinaryHash
    {
        internal static uint ComputeHash(string text)
        {
            uint hash = default;
            if (text != null)
            {
                hash = 2166136261u;
                for (int index = 0; index < text.Length; index++)
                {
                    // XOR each char into the hash, then multiply by the FNV prime.
                    hash = ((char)text[index] ^ hash) * 16777619u;
                }
            }
            return hash;
        }
    }
}
