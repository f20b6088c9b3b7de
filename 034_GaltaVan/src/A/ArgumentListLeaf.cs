/*
 * Pairs a uint count with a uint array holding the argument entries.
 */
namespace A
{
    internal struct ArgumentListLeaf
    {
        internal uint Count;
        internal uint[] Arguments;
    }
}
