/*
 * Lets a performance counter buffer be saved to a BinaryWriter and loaded back, with a sequence
 * number and an optional base-value buffer.
 */
using System.IO;
using GaltaVan.Profiler.RealTime.PerfCounters;

namespace A
{
    internal interface IPerfCounterBufferInternal : IPerfCounterBuffer
    {
        void Load(AO onDemand, bool saveBaseValueBuffer, int seq);

        void Save(BinaryWriter writer, bool saveBaseValueBuffer, int seq);

        CollectedPerformanceCounterBufferData GetCollectedData();

        int Sequence { get; set; }
    }
}
