/*
 * Section number, byte alignment and reserved byte, RVA, length, characteristics and name of one
 * image section.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct SectionSymbol
    {
        internal ushort Section;
        internal byte Alignment;
        internal byte Reserved;
        internal uint Rva;
        internal uint Length;
        internal uint Characteristics;
        internal string Name;
    }
}
