/*
 * Procedure entry: parent, end and next links, length, debug start and end, type index,
 * segment:offset, a flag byte and a name.
 */
namespace A
{
    internal struct ProcedureSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint DebugStart;
        internal uint DebugEnd;
        internal uint TypeIndex;
        internal uint Offset;
        internal ushort Segment;
        internal byte Flags;
        internal string Name;
    }
}
