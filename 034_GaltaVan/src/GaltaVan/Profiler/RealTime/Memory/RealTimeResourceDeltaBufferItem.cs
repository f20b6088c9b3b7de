using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The allocations of an unmanaged resource in one real-time report, and its totals after it, also counting the instances associated with managed memory.
    /// </summary>
    public struct RealTimeResourceDeltaBufferItem : ICompressedItem<RealTimeResourceDeltaBufferItem>
    {
        /// <summary>
        /// Arguments come as allocated counts first, then totals. Within each group the order is
        /// instances, bytes, associated instances, associated bytes. Swapping two arguments of the
        /// same type compiles without notice.
        /// </summary>
        public RealTimeResourceDeltaBufferItem(int allocedInstancesCount, long allocedBytesCount, int allocedAssociatedInstancesCount, long allocedAssociatedBytesCount, int totalInstancesCount, long totalBytesCount, int totalAssociatedInstancesCount, long totalAssociatedBytesCount)
        {
            this.AllocedInstancesCount = allocedInstancesCount;
            this.AllocedBytesCount = allocedBytesCount;
            this.AllocedAssociatedInstancesCount = allocedAssociatedInstancesCount;
            this.AllocedAssociatedBytesCount = allocedAssociatedBytesCount;
            this.TotalInstancesCount = totalInstancesCount;
            this.TotalBytesCount = totalBytesCount;
            this.TotalAssociatedInstancesCount = totalAssociatedInstancesCount;
            this.TotalAssociatedBytesCount = totalAssociatedBytesCount;
        }

        public int AllocedInstancesCount { get; }

        public long AllocedBytesCount { get; }

        /// <summary>
        /// Associated counts are kept apart from the plain allocated counts, in the same pattern of
        /// an instance count and a byte count.
        /// </summary>
        public int AllocedAssociatedInstancesCount { get; }

        public long AllocedAssociatedBytesCount { get; }

        public int TotalInstancesCount { get; }

        public long TotalBytesCount { get; }

        public int TotalAssociatedInstancesCount { get; }

        public long TotalAssociatedBytesCount { get; }

        /// <summary>
        /// All eight counts must match for two items to be equal.
        /// </summary>
        public bool Equals(RealTimeResourceDeltaBufferItem other)
        {
            return this.AllocedInstancesCount == other.AllocedInstancesCount && this.AllocedBytesCount == other.AllocedBytesCount && this.AllocedAssociatedInstancesCount == other.AllocedAssociatedInstancesCount && this.AllocedAssociatedBytesCount == other.AllocedAssociatedBytesCount && this.TotalInstancesCount == other.TotalInstancesCount && this.TotalBytesCount == other.TotalBytesCount && this.TotalAssociatedInstancesCount == other.TotalAssociatedInstancesCount && this.TotalAssociatedBytesCount == other.TotalAssociatedBytesCount;
        }
    }
}
