/*
 * A 128-bit value held as low and high ulong halves.
 */
namespace A
{
    internal struct OctLeaf
    {
        internal ulong Low;
        internal ulong High;
    }
}
