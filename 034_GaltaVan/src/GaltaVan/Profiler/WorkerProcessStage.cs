/*
 * Lists worker-process stages None through Stage4 with explicit values 0 to 4, so any int in that
 * range casts directly to a stage.
 */
namespace GaltaVan.Profiler
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Buffers;
    using GaltaVan.Profiler.RealTime.PerfCounters;
    using System.Runtime.CompilerServices;

    internal enum WorkerProcessStage
    {
        None = 0,
        Stage1 = 1,
        Stage2 = 2,
        Stage3 = 3,
        Stage4 = 4
    }
}
