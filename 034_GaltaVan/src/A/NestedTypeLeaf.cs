/*
 * Padding, a type index and the name of a nested type.
 */
namespace A
{
    internal struct NestedTypeLeaf
    {
        internal ushort Padding;
        internal uint Index;
        internal string Name;
    }
}
