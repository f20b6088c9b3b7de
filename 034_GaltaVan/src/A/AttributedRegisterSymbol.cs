/*
 * Single-register symbol with type index, code offset, segment, flags and name.
 */
namespace A
{
    internal struct AttributedRegisterSymbol
    {
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort Segment;
        internal ushort Flags;
        internal ushort Register;
        internal string Name;
    }
}
