namespace GaltaVan.Profiler.Memory
{
    using System;

    /// <summary>
    /// The groups of data that compared type information holds.
    /// </summary>
    [Flags]
    internal enum ComparedTypeInfoFlags
    {
        None = 0,
        LiveInstances = 1 << 0,
        Unreachable = 1 << 1,
        Collected = 1 << 2,
        Allocated = 1 << 3,
        AllocatedAdvanced = 1 << 4,
    }
}
