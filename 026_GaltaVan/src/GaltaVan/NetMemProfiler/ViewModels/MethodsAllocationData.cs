using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Data about the allocations tracked for a function.
    /// </summary>
    public class MethodsAllocationData
    {
        // Actual fields used to store values.
        private int m_nAllocatedInstances;
        private long m_nAllocatedBytes;

        private int m_nLiveInstances;
        private long m_nLiveBytes;

        private int m_nNewLiveInstances;
        private long m_nNewLiveBytes;

        private bool m_hasManagedInfo;

        private int m_nMemLeakInstances;
        private int m_nDisposedInstances;
        private int m_nDeltaUndisposedInstances;

        // Resource related stuff
        private bool m_hasResourceInfo;
        private bool m_hasSize;
        private bool m_hasAssociatedSize;

        private int m_nAssociatedAllocatedInstances;
        private long m_nAssociatedAllocatedBytes;

        private int m_nAssociatedLiveInstances;
        private long m_nAssociatedLiveBytes;

        private int m_nAssociatedNewLiveInstances;
        private long m_nAssociatedNewBytes;

        // Utilization info

        private bool m_hasUtilizationInfo;
        private int m_gen0Allocs;
        private int m_gen1Allocs;
        private int m_gen2Allocs;
        private int m_largeAllocs;

        private int m_unreachableCount;
        private long m_nUnreachableBytes;

        // Peak info
        private bool m_hasPeakInfo;
        private int m_nCollectedInstances;
        private long m_nCollectedBytes;

        /// <summary>
        /// Sums one compared entry into the method totals. The Has* flags are sticky: once any
        /// added entry sets one, it stays true and is never cleared.
        /// </summary>
        internal void AddComparedFunction(ComparedAllocationsData cmpFunction)
        {
            // The flags are ORed, so a method reports managed, resource or size info if at least
            // one of its entries has it.
            if (cmpFunction.HasManagedInfo)
                m_hasManagedInfo = true;
            if (cmpFunction.HasResourceInfo)
                m_hasResourceInfo = true;
            if (cmpFunction.HasSize)
                m_hasSize = true;
            if (cmpFunction.HasAssociatedSize)
                m_hasAssociatedSize = true;

            // Unchecked int and long addition: if the totals are too large, the int counters wrap
            // silently rather than throw.
            m_nAllocatedInstances += cmpFunction.AllocatedInstancesCount;
            m_nAllocatedBytes += cmpFunction.AllocatedBytesCount;

            m_nLiveInstances += cmpFunction.LiveInstancesCount;
            m_nLiveBytes += cmpFunction.LiveBytesCount;

            m_nNewLiveInstances += cmpFunction.NewLiveInstancesCount;
            m_nNewLiveBytes += cmpFunction.NewLiveBytesCount;

            m_nDisposedInstances += cmpFunction.DisposedInstancesCount;
            m_nDeltaUndisposedInstances += cmpFunction.DeltaUndisposedInstancesCount;

            m_nMemLeakInstances += cmpFunction.MemoryLeakInstancesCount;

            // Associated and unreachable counts are added whether or not HasResourceInfo or
            // HasAssociatedSize is set, so entries without that info must supply zero.
            m_nAssociatedAllocatedInstances += cmpFunction.AssociatedAllocatedInstancesCount;
            m_nAssociatedAllocatedBytes += cmpFunction.AssociatedAllocatedBytesCount;

            m_nAssociatedLiveInstances += cmpFunction.AssociatedLiveInstancesCount;
            m_nAssociatedLiveBytes += cmpFunction.AssociatedLiveBytesCount;

            m_nAssociatedNewLiveInstances += cmpFunction.AssociatedNewLiveInstancesCount;
            m_nAssociatedNewBytes += cmpFunction.AssociatedNewLiveBytesCount;

            m_unreachableCount += cmpFunction.UnreachableInstancesCount;
            m_nUnreachableBytes += cmpFunction.UnreachableBytesCount;

            // Generation counts are only added from entries that carry utilization info; the
            // others leave them unchanged.
            if (cmpFunction.HasUtilizationInfo)
            {
                m_hasUtilizationInfo = true;

                m_gen0Allocs += cmpFunction.Gen0AllocsCount;
                m_gen1Allocs += cmpFunction.Gen1AllocsCount;
                m_gen2Allocs += cmpFunction.Gen2AllocsCount;
                m_largeAllocs += cmpFunction.LargeAllocsCount;
            }

            // Collected counts come only from entries with peak info, so PeakInstancesCount and
            // PeakBytesCount are partial when only some entries have it.
            if (cmpFunction.HasPeakInfo)
            {
                m_hasPeakInfo = true;

                m_nCollectedInstances += cmpFunction.CollectedInstancesCount;
                m_nCollectedBytes += cmpFunction.CollectedBytesCount;
            }

        }

        /// <summary>
        /// Returns true if the number of disposed instances are valid.
        /// </summary>
        public bool HasManagedInfo
        {
            get { return m_hasManagedInfo; }
        }

        /// <summary>
        /// Returns true if resource counting are present for the compared data.
        /// </summary>
        public bool HasResourceInfo
        {
            get { return m_hasResourceInfo; }
        }

        /// <summary>
        /// Returns true if memory size are present for the compared data object.
        /// </summary>
        public bool HasSize
        {
            get { return m_hasSize; }
        }

        /// <summary>
        /// Returns true if associated memory size are present for the compared data object.
        /// </summary>
        public bool HasAssociatedSize
        {
            get { return m_hasAssociatedSize; }
        }

        /// <summary>
        /// Returns true if the garbage collection utilization info are present for the compared data.
        /// </summary>
        public bool HasUtilizationInfo
        {
            get { return m_hasUtilizationInfo; }
        }

        // Allocated at method level

        /// <summary>
        /// Gets the number of instances allocated during the profiling.
        /// </summary>
        public int AllocatedInstancesCount
        {
            get { return m_nAllocatedInstances;  }
        }

        /// <summary>
        /// Gets the number of bytes allocated during the profiling.
        /// </summary>
        public long AllocatedBytesCount
        {
            get { return m_nAllocatedBytes; }
        }

        /// <summary>
        /// Gets the number of live instances 
        /// </summary>
        public int LiveInstancesCount
        {
            get { return m_nLiveInstances;  }
        }

        /// <summary>
        /// Gets the number of live bytes.
        /// </summary>
        public long LiveBytesCount
        {
            get { return m_nLiveBytes; }
        }

        /// <summary>
        /// Gets the number of live instances 
        /// </summary>
        public int NewLiveInstancesCount
        {
            get { return m_nNewLiveInstances; }
        }

        /// <summary>
        /// Gets the number of live bytes.
        /// </summary>
        public long NewLiveBytesCount
        {
            get { return m_nNewLiveBytes;  }
        }

        /// <summary>
        /// Gets the number of disposed instances.
        /// </summary>
        public int DisposedInstancesCount
        {
            get { return m_nDisposedInstances; }
        }

        /// <summary>
        /// Gets the number of undisposed instances that have been disposed between the snapshots.
        /// </summary>
        public int DeltaUndisposedInstancesCount
        {
            get { return m_nDeltaUndisposedInstances; }
        }

        /// <summary>
        /// Gets the number of undisposed instances.
        /// </summary>
        public int MemoryLeakInstancesCount
        { 
            get {return m_nMemLeakInstances; }
        }

        // Associated memory 

        /// <summary>
        /// Gets the number of live instances associated with memory.
        /// </summary>
        public int AssociatedLiveInstancesCount
        {
            get { return m_nAssociatedLiveInstances; }
        }

        /// <summary>
        /// Gets the size of the live memory instances.
        /// </summary>
        public long AssociatedLiveBytesCount
        {
            get { return m_nAssociatedLiveBytes; }
        }

        /// <summary>
        /// Gets the number of instances allocated during the profiling that are associated with memory.
        /// </summary>
        public int AssociatedAllocatedInstancesCount
        {
            get { return m_nAssociatedAllocatedInstances;  }
        }

        /// <summary>
        /// Gets the number of bytes allocated during the profiling.
        /// </summary>
        public long AssociatedAllocatedBytesCount
        {
            get { return m_nAssociatedAllocatedBytes; }
        }

        /// <summary>
        /// Gets the number of new instances that are associated with memory.
        /// </summary>
        public int AssociatedNewLiveInstancesCount
        {
            get { return m_nAssociatedNewLiveInstances; }
        }

        /// <summary>
        /// Gets the size of the associated memory of the new instances.
        /// </summary>
        public long AssociatedNewLiveBytesCount
        {
            get { return m_nAssociatedNewBytes;  }
        }

        // Utilization info

        /// <summary>
        /// Gets the number of objects allocated in generation 0.
        /// </summary>
        public int Gen0AllocsCount
        {
            get { return m_gen0Allocs; }
        }

        /// <summary>
        /// Gets the number of objects allocated in generation 1.
        /// </summary>
        public int Gen1AllocsCount
        {
            get { return m_gen1Allocs; }
        }

        /// <summary>
        /// Gets the number of objects allocated in generation 2.
        /// </summary>
        public int Gen2AllocsCount
        {
            get { return m_gen2Allocs; }
        }

        /// <summary>
        /// Gets the number of objects allocated on the large object heap (>= 85 000 bytes).
        /// </summary>
        public int LargeAllocsCount
        {
            get { return m_largeAllocs;  }
        }

        /// <summary>
        /// Gets the number of objects that have been allocated but are unreachable by tracing the reference's graph.
        /// These instances are likely to be collected during the next garbage collection.
        /// </summary>
        public int UnreachableInstancesCount
        {
            get { return m_unreachableCount; }
        }

        /// <summary>
        /// Gets the number of bytes for the objects that have been allocated but are unreachable by tracing the reference's graph.
        /// These instances are likely to be collected during the next garbage collection.
        /// </summary>
        public long UnreachableBytesCount
        {
            get { return m_nUnreachableBytes; }
        }

        // Peak info

        /// <summary>
        /// Gets if the peak instance informations are present in this object.
        /// </summary>
        public bool HasPeakInfo
        {
            get { return m_hasPeakInfo; }
        }

        /// <summary>
        /// Gets the number of instances that have been collected.
        /// </summary>
        public int CollectedInstancesCount
        {
            get { return m_nCollectedInstances; }
        }

        /// <summary>
        /// Gets the number of bytes collected.
        /// </summary>
        public long CollectedBytesCount
        {
            get { return m_nCollectedBytes; }
        }

        /// <summary>
        /// Gets the approximate number of instances in memory at the peak sample. This includes undisposed objects as those have an increased life-time.
        /// </summary>
        public int PeakInstancesCount
        {
            // Peak is estimated as collected plus live plus unreachable. For example, 10
            // collected, 5 live and 2 unreachable give 17. The result is unchecked int, so large
            // sums can wrap.
            get { return m_nCollectedInstances + m_nLiveInstances + m_unreachableCount; }
        }

        /// <summary>
        /// Gets the approximate amount of memory at the peak sample.
        /// </summary>
        public long PeakBytesCount
        {
            // Same sum in bytes. For example, 1000 collected, 400 live and 100 unreachable bytes
            // give 1500.
            get { return m_nCollectedBytes + m_nLiveBytes + m_nUnreachableBytes; }
        }

    }
}
