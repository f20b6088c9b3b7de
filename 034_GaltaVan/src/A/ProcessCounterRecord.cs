/*
 * Plain value record of one process counter sample: three ids, a 64-bit timestamp and value, and
 * flags.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;
using System;

namespace A
{
    internal struct ProcessCounterRecord
    {
        internal uint ProcessId;
        internal uint CounterId;
        internal uint InstanceId;
        internal long Timestamp;
        internal long Value;
        internal uint Flags;
    }
}
