/*
 * Thunk entry with parent, end and next links, segment:offset, a ushort length, an ordinal byte, a
 * name and variant bytes.
 */
namespace A
{
    internal struct ThunkSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Offset;
        internal ushort Segment;
        internal ushort Length;
        internal byte Ordinal;
        internal string Name;
        internal byte[] Variant;
    }
}
