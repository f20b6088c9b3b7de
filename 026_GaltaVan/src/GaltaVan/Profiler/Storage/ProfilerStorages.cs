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

        AllSessions=1<<3,

        /// <summary>
        /// The default layouts and the layouts of every open session.
        /// </summary>
        Sessions=Default|AllSessions
    }
}
