/*
 * Hashes a string with 32-bit FNV-1a over its UTF-16 chars; null gives 0.
 */
namespace A
{
    internal sealed class StringHash
    {
        internal static uint Compute(string text)
        {
            uint num = 0;
            if (text != null)
            {
                // An empty string returns this starting value, not 0.
                num = 0x811c9dc5;
                for (int i = 0; i < text.Length; i++)
                {
                    num = (((uint) text[i]) ^ (uint) num) * 0x1000193;
                }
            }
            return num;
        }
    }
}
