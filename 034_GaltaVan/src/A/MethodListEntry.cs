/*
 * Attributes, padding, a type index, and a uint array of virtual base offsets.
 */
namespace A
{
    internal struct MethodListEntry
    {
        internal ushort Attributes;
        internal ushort Padding;
        internal uint Index;
        internal uint[] VirtualBaseOffset;
    }
}
