/*
 * Parent and end links, a length, a segment:offset and the expression text.
 */
namespace A
{
    internal struct WithSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Length;
        internal uint Offset;
        internal ushort Segment;
        internal string Expression;
    }
}
