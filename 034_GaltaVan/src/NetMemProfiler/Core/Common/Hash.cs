/*
 * Computes a 32-bit FNV-1a hash over the string's UTF-16 chars, not its bytes; null gives 0 and an
 * empty string gives the offset basis.
 */
namespace NetMemProfiler.Core.Common
{
    internal sealed class Hash
    {
        internal static uint ComputeHash(string text)
        {
            uint num = 0;
            if (text != null)
            {
                num = 0x811c9dc5;
                for (int i = 0; i < text.Length; i++)
                {
                    num = (text[i] ^ num) * 0x1000193;
                }
            }
            return num;
        }
    }
}
