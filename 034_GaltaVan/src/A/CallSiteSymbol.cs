/*
 * Call-site entry with offset, type index, ushort section, parent, end and next links, length,
 * flags and name.
 */
namespace A
{
    internal struct CallSiteSymbol
    {
        internal uint Offset;
        internal uint TypeIndex;
        internal ushort Section;
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint Flags;
        internal string Name;
    }
}
