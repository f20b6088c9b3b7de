/*
 * Field holders for CodeView line data: per-file blocks with a count and length, line entries,
 * column ranges, the section span that lines cover, and subsection directory entries.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    internal struct SourceFileBlock
    {
        internal uint Index;
        internal uint Count;
        internal uint Length;
    }

    internal struct LineEntry
    {
        internal uint Offset;
        internal uint Flags;
    }

    internal struct ColumnRange
    {
        internal ushort Start;
        internal ushort End;
    }

    internal struct LineSection
    {
        internal uint Offset;
        internal ushort Section;
        internal ushort Flags;
        internal uint CodeSize;
    }

    internal struct DirectoryEntry
    {
        internal ushort Subsection;
        internal ushort ModuleIndex;
        internal uint Offset;
        internal uint Size;
    }
}
