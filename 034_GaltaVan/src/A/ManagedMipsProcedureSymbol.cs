/*
 * Procedure entry with the same links, ranges and register-save fields as MipsProcedureSymbol, but
 * with a Token where that struct has a TypeIndex; the return and frame registers are each a byte.
 */
namespace A
{
    internal struct ManagedMipsProcedureSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint DebugStart;
        internal uint DebugEnd;
        internal uint RegisterSave;
        internal uint FloatSave;
        internal uint IntegerOffset;
        internal uint FloatOffset;
        internal uint Token;
        internal uint Offset;
        internal ushort Segment;
        internal byte ReturnRegister;
        internal byte FrameRegister;
        internal string Name;
    }
}
