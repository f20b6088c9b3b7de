/*
 * A perf counter buffer exposes its buffer id, its session process and its instance name, and the
 * enum classifies counter instances.
 */
using System;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    public interface IPerfCounterBuffer
    {
        BufferId BufferId { get; }

        SessionProcessId ProcessId { get; }

        string InstanceName { get; }
    }

    public enum PerfCounterInstanceType
    {
        Unknown,
        Single,
        Named,
        Process,
    }
}
