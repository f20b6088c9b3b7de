/*
 * Extends IPerfCounterBuffer with output. The buffer can be written to an OC or to a BinaryWriter,
 * each call taking an includeAll switch and a start index, or gathered into a
 * CollectedPerformanceCounterBufferData. It also carries a settable BufferIndex.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;
using System.IO;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    using System.Runtime.CompilerServices;
    using static GaltaVan.Diagnostics.TraceUtils;

    internal interface IPerfCounterBufferWriter : IPerfCounterBuffer
    {
        void WriteTo(OC output, bool includeAll, int startIndex);
        void WriteBinary(BinaryWriter output, bool includeAll, int startIndex);
        CollectedPerformanceCounterBufferData GetCollectedData();
        int BufferIndex { get; set; }
    }
}
