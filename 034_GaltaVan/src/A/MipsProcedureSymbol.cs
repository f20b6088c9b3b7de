/*
 * Procedure entry with parent, end and next links, length and debug range, integer and float
 * register-save values with their offsets, type index, segment:offset, byte-sized return and frame
 * registers, and name.
 */
namespace A
{
    internal struct MipsProcedureSymbol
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
        internal uint TypeIndex;
        internal uint Offset;
        internal ushort Segment;
        internal byte ReturnRegister;
        internal byte FrameRegister;
        internal string Name;
    }
}
