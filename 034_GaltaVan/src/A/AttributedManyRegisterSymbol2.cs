/*
 * Like AttributedManyRegisterSymbol but with a ushort count and ushort registers, so register
 * numbers above 255 fit.
 */
namespace A
{
    internal struct AttributedManyRegisterSymbol2
    {
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort Segment;
        internal ushort Flags;
        internal ushort Count;
        internal ushort[] Registers;
        internal string Name;
    }
}
