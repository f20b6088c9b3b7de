using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// The values of one collected performance counter (of a process or an instance), one item
    /// per report of the counters.
    /// </summary>
    public class PerfCounterBuffer : CompressedBuffer<double>, IPerfCounterBuffer
    {
        internal PerfCounterBuffer(BufferId bufferId, SessionProcessId processId, string instanceName, int linearIndexBase)
            : base(linearIndexBase)
        {
            this.BufferId = bufferId;
            this.ProcessId = processId;
            this.InstanceName = instanceName;
        }

        public BufferId BufferId { get; }

        public SessionProcessId ProcessId { get; }

        public string InstanceName { get; }

        internal override bool ItemsWithoutSize
        {
            get { return true; }
        }

        internal override double ReadItem(BufferReader reader, int itemSize)
        {
            return reader.ReadDouble();
        }

        internal override void WriteItem(BinaryWriter writer, double item)
        {
            writer.Write(item);
        }
    }
}
