using System;

namespace GaltaVan.Profiler.Storage
{
    /// <summary>
    /// Combinable storage sources.
    /// </summary>
    [Flags]
    public enum ProfilerStorages
    {
        None=0,
        Default=1,
        SessionProjects=1<<1,
        AllProjects=1<<2,

        /// <summary>
        /// AllSessions is 0, which is the same value as None.
        /// </summary>
        AllSessions=0
    }
}
