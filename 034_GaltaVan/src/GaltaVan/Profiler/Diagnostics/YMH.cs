using System;

namespace GaltaVan.Profiler.Diagnostics
{
    /// <summary>
    /// Flags, so both sides combine as Old | New = 3.
    /// </summary>
    [Flags]
    enum ComparisonSide
    {
        None = 0,
        Old = 1,
        New = 2,
    }

    /// <summary>
    /// Each value is a distinct bit, so states combine, for example New | Collected = 5.
    /// </summary>
    [Flags]
    enum AllocationStateFlags
    {
        New =  1,
        Old = 2,

        /// <summary>
        /// Collected
        /// </summary>
        Collected = 4,

        /// <summary>
        /// Original.
        /// </summary>
        Original = 8,

        UpdatedOnOldProfiler = 16,

        /// <summary>
        /// Updated on new profiler.
        /// </summary>
        UpdatedOnNewProfiler = 32,
    }
}
