using System.IO;
using A;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// The values of one collected operation counter, each with the number of operations it was
    /// taken over; one item per report of the counters.
    /// </summary>
    public class PerfCounterOperationBuffer : CompressedBuffer<OperationValue>, IPerfCounterBuffer
    {
        internal PerfCounterOperationBuffer(BufferId bufferId, SessionProcessId processId, string instanceName, int linearIndexBase)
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

        internal override OperationValue ReadItem(BufferReader reader, int itemSize)
        {
            double value = reader.ReadDouble();
            return new OperationValue(value, reader.ReadInt32());
        }

        internal override void WriteItem(BinaryWriter writer, OperationValue item)
        {
            writer.Write(item.Value);
            writer.Write(item.SampleCount);
        }
    }
}
