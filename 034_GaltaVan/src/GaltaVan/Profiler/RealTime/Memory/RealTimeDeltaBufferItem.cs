using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The allocations of a managed type in one real-time report, and its instance totals after it.
    /// </summary>
    public struct RealTimeDeltaBufferItem : ICompressedItem<RealTimeDeltaBufferItem>
    {
        /// <summary>
        /// The first two counts cover this report only. The totals are the state after the report.
        /// </summary>
        public RealTimeDeltaBufferItem(int allocsCount, long bytesCount, int totalInstancesCount, long totalBytesCount)
        {
            this.AllocsCount = allocsCount;
            this.BytesCount = bytesCount;
            this.TotalInstancesCount = totalInstancesCount;
            this.TotalBytesCount = totalBytesCount;
        }

        public int AllocsCount { get; }

        public long BytesCount { get; }

        public int TotalInstancesCount { get; }

        public long TotalBytesCount { get; }

        /// <summary>
        /// Items are equal only when all four counts match, so equal allocations with different
        /// totals still differ.
        /// </summary>
        public bool Equals(RealTimeDeltaBufferItem other)
        {
            return this.AllocsCount == other.AllocsCount && this.BytesCount == other.BytesCount && this.TotalInstancesCount == other.TotalInstancesCount && this.TotalBytesCount == other.TotalBytesCount;
        }
    }
}
