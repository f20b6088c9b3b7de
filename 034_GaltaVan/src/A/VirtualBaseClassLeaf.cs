/*
 * Attributes, base type index, virtual base pointer index and offset bytes.
 */
namespace A
{
    internal struct VirtualBaseClassLeaf
    {
        internal ushort Attributes;
        internal uint Index;
        internal uint VirtualBasePointer;
        internal byte[] Offset;
    }
}
