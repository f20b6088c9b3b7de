/*
 * A padding ushort followed by a uint type index.
 */
namespace A
{
    internal struct VirtualFunctionTableLeaf
    {
        internal ushort Padding;
        internal uint TypeIndex;
    }
}
