/*
 * Extends the performance counter buffer contract with output through an FU writer or a
 * BinaryWriter, a collected-data snapshot and a settable maximum sample count. Both writers take
 * an includeAll flag and a start index.
 */
using System.IO;
using GaltaVan.Profiler.RealTime.PerfCounters;
using System.Security;

namespace NetMemProfiler.Core.Internal
{
    internal interface ICollectedPerfCounterBuffer : IPerfCounterBuffer
    {
        void Write(FU writer, bool includeAll, int startIndex);
        void WriteBinary(BinaryWriter writer, bool includeAll, int startIndex);
        CollectedPerformanceCounterBufferData GetCollectedData();
        int MaxSampleCount {
            get;
            set;
        }
    }
}
