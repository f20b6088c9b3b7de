/*
 * Token, segment and offset location, and the name of a data item.
 */
namespace A
{
    internal struct ManagedDataSymbol
    {
        internal uint Token;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }
}
