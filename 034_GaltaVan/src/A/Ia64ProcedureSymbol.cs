/*
 * Procedure entry with parent, end and next links, length, debug start and end, type index,
 * segment:offset location, return register, flags and name.
 */
namespace A
{
    internal struct Ia64ProcedureSymbol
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
        internal ushort ReturnRegister;
        internal byte Flags;
        internal string Name;
    }
}
