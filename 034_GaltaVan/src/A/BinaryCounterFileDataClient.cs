/*
 * Enums and constants that describe a binary counter file: the kinds of record, the open states of
 * the file, an error code and numeric section ids.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;

namespace A
{
    internal enum BinaryCounterFileRecordKind
    {
        None = 0,
        Header = 1,
        ProcessCounters = 2,
        MachineCounters = 3,
        End = 4,
    }

    internal enum BinaryCounterFileState
    {
        Closed = 0,
        Opening = 1,
        Open = 2,
        Failed = 3
    }

    internal static class BinaryCounterFileConstants
    {
        /// <summary>
        /// The cast needs unchecked because the literal exceeds int.MaxValue, so the int that is
        /// stored is negative.
        /// </summary>
        internal const int ErrorCode = unchecked((int)0x800007D2);
        internal const uint ProcessCountersSectionId = (uint)100;
        internal const uint MachineCountersSectionId = 200;
        internal const int CategoriesSectionId = 300;
        internal const int InstancesSectionId = 400;

    }
}
