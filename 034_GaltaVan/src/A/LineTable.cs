/*
 * Offset, length and section, followed by the line entries for that range.
 */
namespace A
{
    internal struct LineTable
    {
        internal uint Offset;
        internal uint Length;
        internal ushort Section;
        internal LineEntry[] Entries;
    }
}
