/*
 * Frame offset, type index, code offset, segment, flags and name for one symbol.
 */
namespace A
{
    internal struct AttributedFrameRelativeSymbol
    {
        internal uint Offset;
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort Segment;
        internal ushort Flags;
        internal string Name;
    }
}
