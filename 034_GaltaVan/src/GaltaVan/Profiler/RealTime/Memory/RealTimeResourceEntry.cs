using System.IO;
using A;
using GaltaVan.Metadata.Native;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The real-time entry of an unmanaged resource under one resource kind: its allocation deltas
    /// and totals, one item per report. Size totals count each item as 48 bytes.
    /// </summary>
    public class RealTimeResourceEntry : RealTimeInstanceSetEntry
    {
        // The bytes the delta buffer stores for one item.
        private const int ItemSize = 48;

        private readonly UnmanagedResource resource;

        /// <summary>
        /// The delta history starts one before analysisIndex, with a zero seed item there, so the
        /// buffer is never empty.
        /// </summary>
        internal RealTimeResourceEntry(UnmanagedResource resource, int analysisIndex, IRealTimeDataHandler handler)
            : base(handler)
        {
            this.resource = resource;
            this.DeltaBuffer = new RealTimeResourceDeltaBuffer(analysisIndex - 1);
            this.DeltaBuffer.SetItem(analysisIndex - 1, default(RealTimeResourceDeltaBufferItem));
        }

        /// <summary>
        /// Nothing is added here: the buffer starts empty with a linear base of 0, to be read.
        /// </summary>
        internal RealTimeResourceEntry(IRealTimeDataHandler handler, UnmanagedResource resource)
            : base(handler)
        {
            this.resource = resource;
            this.DeltaBuffer = new RealTimeResourceDeltaBuffer(0);
        }

        /// <summary>The resource; null for a summary entry.</summary>
        public UnmanagedResource Resource
        {
            get { return this.resource; }
        }

        public RealTimeResourceDeltaBuffer DeltaBuffer { get; }

        internal int CompressedSize
        {
            get { return this.DeltaBuffer.CompressedCount * ItemSize; }
        }

        internal int ExpandedSize
        {
            get { return this.DeltaBuffer.ExpandedCount * ItemSize; }
        }

        /// <summary>Reads the stored delta history.</summary>
        internal void ReadReport(BufferReader reader, bool current, int index)
        {
            this.DeltaBuffer.Read(reader, current, index);
        }

        /// <summary>Sets the number of reports the read history covers.</summary>
        internal void SetExpandedTotalCount(int totalCount)
        {
            this.DeltaBuffer.ExpandedTotalCount = totalCount;
        }

        /// <summary>
        /// Writes the delta history; a write from the first report after the initial base starts at
        /// the base, so the seed item is included.
        /// </summary>
        internal void WriteReport(BinaryWriter writer, bool current, int index)
        {
            if (current && index == this.DeltaBuffer.InitialLinearIndexBase + 1)
                index--;
            this.DeltaBuffer.Write(writer, current, index);
        }

        /// <summary>Adds the counts of a report as the next item.</summary>
        internal void ApplyResourceDelta(ref ResourceDeltaItem item)
        {
            this.DeltaBuffer.SetItem(this.DeltaBuffer.ExpandedTotalCount, item.counts);
        }

        /// <summary>
        /// Adds an item for a report that had no counts of the resource: the last totals carried on,
        /// with nothing allocated.
        /// </summary>
        internal void AddCarriedItem()
        {
            RealTimeResourceDeltaBufferItem last = this.DeltaBuffer.LastItem;
            this.DeltaBuffer.SetItem(this.DeltaBuffer.ExpandedTotalCount, new RealTimeResourceDeltaBufferItem(0, 0L, 0, 0L,
                last.TotalInstancesCount, last.TotalBytesCount, last.TotalAssociatedInstancesCount, last.TotalAssociatedBytesCount));
        }

        /// <summary>Drops the history before analysisIndex; the base only moves forward.</summary>
        internal void Reduce(int analysisIndex, int finalizationBufferIndex, int fullGCBufferIndex)
        {
            if (this.DeltaBuffer.LinearIndexBase < analysisIndex)
                this.DeltaBuffer.LinearIndexBase = analysisIndex;
        }

        internal void Compact()
        {
            this.DeltaBuffer.Compact();
        }
    }
}
