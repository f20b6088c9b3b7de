using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// A real-time report of one runtime taken at a GC: its time, its flags, the data of each type
    /// and the runtime's GC statistics.
    /// </summary>
    internal sealed class TypeSnapshot
    {
        internal TimeSpan Time;
        internal ReportFlags Flags;
        internal GcDataEntry[] Entries;
        internal RuntimeStatsNotification RuntimeStats;
    }
}
