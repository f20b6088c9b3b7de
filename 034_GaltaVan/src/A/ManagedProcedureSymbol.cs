/*
 * Has the same fields as ProcedureSymbol, with a Token in place of TypeIndex, plus a ushort
 * ReturnRegister.
 */
namespace A
{
    internal struct ManagedProcedureSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint DebugStart;
        internal uint DebugEnd;
        internal uint Token;
        internal uint Offset;
        internal ushort Segment;
        internal byte Flags;
        internal ushort ReturnRegister;
        internal string Name;
    }
}
