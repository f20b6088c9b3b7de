/*
 * Single method with attributes, a type index, virtual base offsets and a name.
 */
namespace A
{
    internal struct OneMethodLeaf
    {
        internal ushort Attributes;
        internal uint Index;
        internal uint[] VirtualBaseOffset;
        internal string Name;
    }
}
