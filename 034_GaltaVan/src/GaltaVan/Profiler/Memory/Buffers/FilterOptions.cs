/*
 * Declares a [Flags] enum of seven single-bit options plus None, so options combine by OR; for
 * example, Option2 | Option8 is 10.
 */
using System;
using System.Diagnostics.Contracts;

namespace GaltaVan.Profiler.Memory.Buffers
{
    using GaltaVan.Profiler.Memory.Filters;

    [Flags]
    internal enum FilterOptions
    {
        None = 0,
        Option1 = 1,
        Option2 = 2,
        Option4 = 4,
        Option8 = 8,
        Option16 = 16,
        Option32 = 32,
        Option64 = 64
    }
}
