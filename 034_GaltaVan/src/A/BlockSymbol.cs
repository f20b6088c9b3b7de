/*
 * Named block with parent and end links, a length and a segment:offset start.
 */
namespace A
{
    internal struct BlockSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Length;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }
}
