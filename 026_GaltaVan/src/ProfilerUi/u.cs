using System;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Presenters;

namespace ProfilerUi
{
    /// <summary>
    /// Accumulates the totals of compared allocation data.
    /// </summary>
    public class AllocationComparisonTotals
    {
        #region Allocation

        /// <summary>
        /// Counts are int and byte totals are long; the sums in Accumulate are unchecked, so very
        /// large instance totals wrap.
        /// </summary>
        private int m_allocCount;
        private long m_allocBytesCount;

        /// <summary>
        /// Gets the number of allocated instances.
        /// </summary>
        public int AllocatedInstances => this.m_allocCount;

        /// <summary>
        /// Gets the number of allocated bytes.
        /// </summary>
        public long AllocatedBytes => this.m_allocBytesCount;

        #endregion

        #region Collected instances

        /// <summary>
        /// Collected counts are added only from data that has peak info, so they stay 0 while this
        /// is false.
        /// </summary>
        private bool m_hasPeakInfo;
        private int m_collectedInstancesCount;
        private long m_collectedBytesCount;

        /// <summary>
        /// Gets whether the data has peak memory info.
        /// </summary>
        public bool HasPeakInfo => this.m_hasPeakInfo;

        /// <summary>
        /// Gets the number of instances that has been collected.
        /// </summary>
        public int CollectedInstances => this.m_collectedInstancesCount;

        /// <summary>
        /// Gets the number of collected bytes.
        /// </summary>
        public long CollectedBytes => this.m_collectedBytesCount;

        #endregion
        
        #region Live instances

        private bool m_hasManagedInfo;
        private int m_liveInstancesCount;
        private long m_liveBytesCount;
        private int m_newLiveInstancesCount;
        private long m_newLiveBytesCount;
        private int m_memoryLeakInstancesCount;

        /// <summary>
        /// Gets whether the data has managed memory info.
        /// </summary>
        public bool HasManagedInfo => this.m_hasManagedInfo;

        /// <summary>
        /// Gets the number of live instances.
        /// </summary>
        public int LiveInstances => this.m_liveInstancesCount;

        /// <summary>
        /// Gets the number of bytes associated with live instances.
        /// </summary>
        public long LiveBytes => this.m_liveBytesCount;

        /// <summary>
        /// Gets the number of new live instances.
        /// </summary>
        public int NewLiveInstances => this.m_newLiveInstancesCount;

        /// <summary>
        /// Gets the number of bytes associated with new live instances.
        /// </summary>
        public long NewLiveBytes => this.m_newLiveBytesCount;

        /// <summary>
        /// Gets the number of memory leaks instances.
        /// </summary>
        public int MemoryLeakInstances => this.m_memoryLeakInstancesCount;

        #endregion

        #region Memory leaks

        /// <summary>
        /// Delta counts can be negative in comparisons, so sums here may drop below zero.
        /// </summary>
        private int m_disposedInstancesCount;
        private int m_deltaUndisposedInstancesCount;

        /// <summary>
        /// Gets the number of disposed instances.
        /// </summary>
        public int DisposedInstances => this.m_disposedInstancesCount;

        /// <summary>
        /// Gets the number of undisposed instances of this instance type.
        /// </summary>
        /// <remarks>
        /// The value may be negative or non-zero for comparisons.
        /// </remarks>
        public int DeltaUndisposedInstances => this.m_deltaUndisposedInstancesCount;

        #endregion

        #region Unreachable instances

        private int m_unreachableInstancesCount;
        private long m_unreachableBytesCount;

        /// <summary>
        /// Gets the number of unreachable instances.
        /// </summary>
        public int UnreachableInstances => this.m_unreachableInstancesCount;

        /// <summary>
        /// Gets the number of unreachable bytes.
        /// </summary>
        public long UnreachableBytes => this.m_unreachableBytesCount;

        #endregion

        #region Admin/resource memory

        private int m_memoryLeakAdminInstancesCount;
        private long m_memoryLeakAdminBytesCount;
        private bool m_hasResourceInfo;

        /// <summary>
        /// Gets whether the instances have resource memory info.
        /// </summary>
        public bool HasResourceInfo => this.m_hasResourceInfo;

        /// <summary>
        /// Gets the number of associated allocated instances.
        /// </summary>
        public int AssociatedAllocatedInstances => this.m_memoryLeakAdminInstancesCount;

        /// <summary>
        /// Gets the number of associated allocated bytes.
        /// </summary>
        public long AssociatedAllocatedBytes => this.m_memoryLeakAdminBytesCount;

        #endregion

        #region Associated size memory

        private bool m_hasAssociatedSize;
        private int m_associatedLiveInstancesCount;
        private long m_associatedLiveBytesCount;
        private int m_associatedNewLiveInstancesCount;
        private long m_associatedNewLiveBytesCount;

        /// <summary>
        /// Gets whether the instances have associated size info.
        /// </summary>
        public bool HasAssociatedSize => this.m_hasAssociatedSize;

        /// <summary>
        /// Gets the number of associated live instances.
        /// </summary>
        public int AssociatedLiveInstances => this.m_associatedLiveInstancesCount;

        /// <summary>
        /// Gets the number of associated live bytes.
        /// </summary>
        public long AssociatedLiveBytes => this.m_associatedLiveBytesCount;

        /// <summary>
        /// Gets the number of new associated live instances.
        /// </summary>
        public int AssociatedNewLiveInstances => this.m_associatedNewLiveInstancesCount;

        /// <summary>
        /// Gets the number of new associated live bytes.
        /// </summary>
        public long AssociatedNewLiveBytes => this.m_associatedNewLiveBytesCount;

        #endregion

        #region Utilization

        /// <summary>
        /// Generation counts are added only from data that has utilization info; otherwise they
        /// stay 0.
        /// </summary>
        private bool m_hasUtilizationInfo;
        private int m_gen0AllocCount;
        private int m_gen1AllocCount;
        private int m_gen2AllocCount;
        private int m_largeAllocCount;

        /// <summary>
        /// Gets whether the data has utilization info.
        /// </summary>
        public bool HasUtilizationInfo => this.m_hasUtilizationInfo;

        /// <summary>
        /// Gets the number of instances allocated in gen 0.
        /// </summary>
        public int Gen0Allocs => this.m_gen0AllocCount;

        /// <summary>
        /// Gets the number of instances allocated in gen 1.
        /// </summary>
        public int Gen1Allocs => this.m_gen1AllocCount;

        /// <summary>
        /// Gets the number of instances allocated in gen 2.
        /// </summary>
        public int Gen2Allocs => this.m_gen2AllocCount;

        /// <summary>
        /// Gets the number of instances allocated on the large heap.
        /// </summary>
        public int LargeAllocs => this.m_largeAllocCount;

        #endregion

        #region Totals

        /// <summary>
        /// Gets the total number of collected, live and unreachable instances.
        /// </summary>
        public int TotalInstances => this.m_collectedInstancesCount + this.m_liveInstancesCount + this.m_unreachableInstancesCount;

        /// <summary>
        /// Gets the total number of collected, live and unreachable bytes.
        /// </summary>
        public long TotalBytes => this.m_collectedBytesCount + this.m_liveBytesCount + this.m_unreachableBytesCount;

        #endregion

        /// <summary>
        /// Adds one compared-allocations record to the totals. The Has* flags are sticky: once any
        /// record sets one, it stays true. Calling this twice with the same record counts it twice.
        /// </summary>
        internal void Accumulate(GaltaVan.Profiler.Memory.ComparedAllocationsData allocsData)
        {
            if(allocsData.HasManagedInfo)
                this.m_hasManagedInfo = true;

            if(allocsData.HasResourceInfo)
                this.m_hasResourceInfo = true;

            if(allocsData.HasAssociatedSize)
                this.m_hasAssociatedSize = true;

            // These counts are added whatever the flags say, so records without managed or
            // resource info still add their values, normally 0.
            this.m_allocCount += allocsData.AllocatedInstancesCount;
            this.m_allocBytesCount += allocsData.AllocatedBytesCount;
            this.m_liveInstancesCount += allocsData.LiveInstancesCount;
            this.m_liveBytesCount += allocsData.LiveBytesCount;
            this.m_newLiveInstancesCount += allocsData.NewLiveInstancesCount;
            this.m_newLiveBytesCount += allocsData.NewLiveBytesCount;
            this.m_disposedInstancesCount += allocsData.DisposedInstancesCount;
            this.m_deltaUndisposedInstancesCount += allocsData.DeltaUndisposedInstancesCount;
            this.m_memoryLeakInstancesCount += allocsData.MemoryLeakInstancesCount;
            this.m_memoryLeakAdminInstancesCount += allocsData.AssociatedAllocatedInstancesCount;
            this.m_memoryLeakAdminBytesCount += allocsData.AssociatedAllocatedBytesCount;
            this.m_associatedLiveInstancesCount += allocsData.AssociatedLiveInstancesCount;
            this.m_associatedLiveBytesCount += allocsData.AssociatedLiveBytesCount;
            this.m_associatedNewLiveInstancesCount += allocsData.AssociatedNewLiveInstancesCount;
            this.m_associatedNewLiveBytesCount += allocsData.AssociatedNewLiveBytesCount;
            this.m_unreachableInstancesCount += allocsData.UnreachableInstancesCount;
            this.m_unreachableBytesCount += allocsData.UnreachableBytesCount;

            // For example, records with 10 and 5 gen 0 allocations where only the first has
            // utilization info give Gen0Allocs = 10.
            if(allocsData.HasUtilizationInfo)
            {
                this.m_hasUtilizationInfo = true;
                this.m_gen0AllocCount += allocsData.Gen0AllocsCount;
                this.m_gen1AllocCount += allocsData.Gen1AllocsCount;
                this.m_gen2AllocCount += allocsData.Gen2AllocsCount;
                this.m_largeAllocCount += allocsData.LargeAllocsCount;
            }

            // Collected counts are taken only from records with peak info, which also affects
            // TotalInstances and TotalBytes.
            if(allocsData.HasPeakInfo)
            {
                this.m_hasPeakInfo = true;
                this.m_collectedInstancesCount += allocsData.CollectedInstancesCount;
                this.m_collectedBytesCount += allocsData.CollectedBytesCount;
            }
        }
    }

    /// <summary>
    /// Holds the context of a call-stacks view.
    /// </summary>
    public class CallStacksViewContext
    {
        /// <summary>
        /// Holds its values only for later use; nothing is exposed or computed from them.
        /// </summary>
        private CallStacksAndMethodsViewSettings m_settings;
        private j.CallStackRecord m_currentCollapedStacks;
        private double m_maxTileWidth;

        internal CallStacksViewContext(j.CallStackRecord currentCollapedStacks, CallStacksAndMethodsViewSettings settings,
            double maxTileWidth)
        {
            this.m_currentCollapedStacks = currentCollapedStacks;
            this.m_maxTileWidth = maxTileWidth;
            this.m_settings = settings;
        }
    }
}
