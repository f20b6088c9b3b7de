using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The data of one type (TypeId) under one resource kind (KindId) in a real-time report of the agent: its
    /// instance update and, after a full GC, its live instances and bytes.
    /// </summary>
    internal struct GcDataEntry : IInstanceUpdateEntry
    {
        internal ManagedTypeId TypeId;
        internal uint KindId;
        // The allocations since the previous report.
        internal long AllocCount;
        internal int instanceCount;
        internal long totalBytes;
        internal int referenceCount;
        internal long referenceBytes;
        internal int undisposedCount;
        internal int finalizedCount;
        internal int LiveInstanceCount;
        internal long LiveBytes;
        internal int CollectionCount;

        public int InstanceCount => this.instanceCount;

        public long TotalBytes => this.totalBytes;

        public int ReferenceCount => this.referenceCount;

        public long ReferenceBytes => this.referenceBytes;

        public int UndisposedCount => this.undisposedCount;

        public int FinalizedCount => this.finalizedCount;
    }
}
