using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// A real-time report of one runtime between GCs: its time and the instance updates of each type.
    /// </summary>
    internal sealed class TypeDeltaReport
    {
        internal TimeSpan Time;
        internal GcDataEntry[] Entries;
    }
}
