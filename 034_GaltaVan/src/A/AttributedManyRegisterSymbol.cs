/*
 * Lists registers as bytes under a byte-sized count, plus type, code position, segment, flags and
 * name.
 */
namespace A
{
    internal struct AttributedManyRegisterSymbol
    {
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort Segment;
        internal ushort Flags;
        internal byte Count;
        internal byte[] Registers;
        internal string Name;
    }
}
