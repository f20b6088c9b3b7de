/*
 * Declares a [Flags] enum with two single-bit options written as shifts, so Option1 | Option2 is
 * 3, while None, written 0 << 0, is zero.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.PerfCounters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Cryptography;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    using System.Runtime.CompilerServices;

    [Flags]
    internal enum PerfmonOptions
    {
        None = 0 << 0,
        Option1 = 1 << 0,
        Option2 = 1 << 1,
    }
}
