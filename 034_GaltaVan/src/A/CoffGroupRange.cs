/*
 * Size, characteristics bits, offset and segment describing one COFF group.
 */
namespace A
{
    internal struct CoffGroupRange
    {
        internal uint Size;
        internal uint Characteristics;
        internal uint Offset;
        internal ushort Segment;
    }
}
