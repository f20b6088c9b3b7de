/*
 * Holds one record's header: id, flags, kind, a 64-bit start and length, and a count.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
    internal struct RecordHeader
    {
        internal UInt32 Id;
        internal UInt32 Flags;
        internal UInt32 Kind;
        internal Int64 Start;
        internal Int64 Length;
        internal UInt32 Count;
    }
}
