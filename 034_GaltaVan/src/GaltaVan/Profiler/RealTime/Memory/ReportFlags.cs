using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// What a real-time report of the agent holds besides the instance updates.
    /// </summary>
    [Flags]
    internal enum ReportFlags
    {
        None = 0,

        /// <summary>The report was taken at a full GC and holds heap information.</summary>
        t = 1
    }
}
