/*
 * Small enums and plain structs shared across the profiler core: search, read, load and lookup
 * modes, record kinds and format markers, and pairs of offsets, lengths, lines and segments.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    internal enum SymbolSearchMode : int
    {
        Exact = 0,
        Nearest = 1,
    }

    internal enum ReadMode : int
    {
        Sequential = 0,
        Random = 1,
    }

    internal enum LoadState : int
    {
        NotLoaded = 0,
        Loaded = 1,
    }

    internal enum MatchKind : int
    {
        None = 0,
        Match = 1,
    }

    internal enum ProcessingState : int
    {
        Pending = 0,
        Completed = 1,
    }

    internal enum SymbolSource : int
    {
        None = 0,
        Pdb = 1,
        Export = 2,
    }

    internal enum ReadStatus : int
    {
        Success = 0,
        EndOfData = 1,
        Failed = 2,
    }

    internal enum ArchiveKind : int
    {
        None = 0,
        Zip = 1,
        Zip64 = 2,
    }

    internal enum LookupResult : int
    {
        NotFound = 0,
        Found = 1,
        Ambiguous = 2,
    }

    /// <summary>
    /// Values start at 1, so a zeroed byte has no RecordKind name.
    /// </summary>
    internal enum RecordKind : byte
    {
        Start = 1,
        Data = 2,
        End = 3,
    }

    internal enum FormatVersion : byte
    {
        Original = 0,
        Extended = 1,
    }

    /// <summary>
    /// Not marked [Flags]; Valid is bit 0, and a value with other bits set prints as a number.
    /// </summary>
    internal enum RecordFlags : byte
    {
        Valid = 1,
    }

    /// <summary>
    /// The two byte extremes, 0 and 255.
    /// </summary>
    internal enum FillByte : byte
    {
        Zero = 0,
        Full = 255,
    }

    internal enum FileMarker : int
    {
        Header = 61584,
        Version = 16,
        Tag = 21587,
        None = 0,
    }

    internal enum ReservedRange : int
    {
        Start = 1950,
        Middle = 1951,
        End = 1952,
    }

    internal struct TaggedValue
    {
        /// <summary>
        /// Public fields, unlike the internal ones in the other structs here.
        /// </summary>
        public ANJ Kind;
        public uint Value;
    }

    internal struct VersionPair
    {
        internal byte Major;
        internal byte Minor;
    }

    internal struct FixedString
    {
        /// <summary>
        /// Null in a default instance; copying the struct shares the same array.
        /// </summary>
        internal char[] Characters;
    }

    internal struct ModuleSectionIndex
    {
        internal ushort Module;
        internal ushort Section;
    }

    internal struct OffsetMapEntry
    {
        internal uint Index;
        /// <summary>
        /// Offset, Start and Length are signed int, so Start + Length overflows past 2147483647 in
        /// unchecked code.
        /// </summary>
        internal int Offset;
        internal int Start;
        internal int Length;
    }

    internal struct LineInfo
    {
        internal int Offset;
        internal int Line;
        internal int Column;
    }

    internal struct SignedValue
    {
        internal int Value;
    }

    internal struct SegmentMapEntry
    {
        internal uint Offset;
        internal uint Length;
        internal ushort Segment;
        internal ushort Flags;
    }
}
