namespace GaltaVan.Profiler.Memory
{
    using System;

    /// <summary>
    /// The groups of statistics that a compared info holds; each group is a distinct bit.
    /// </summary>
    [Flags]
    internal enum ProfilerOptions
    {
        None = 0,
        InstanceStatistics = 1 << 0,
        BasicStatistics = 1 << 1,
        AllocationStatistics = 1 << 2,
        GenerationStatistics = 1 << 3,
        CollectedStatistics = 1 << 4,
        DisposeStatistics = 1 << 5,
    }
}
