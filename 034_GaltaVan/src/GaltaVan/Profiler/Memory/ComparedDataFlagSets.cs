/*
 * Named combinations of ComparedDataFlag values, each formed by ORing individual flags into one
 * compile-time constant so that callers can request a group of compared columns with a single
 * value. The groups overlap and build on one another. For example, LiveAndAllocatedData equals
 * LiveInstances | LiveBytes | AllocationData, and BasicSnapshotData is LiveAndAllocatedData plus
 * MemoryLeakInstances, UnreachableInstances and UnreachableBytes. AllData contains every flag used
 * by the other sets in this class. When adding a new group, build it only from members of
 * ComparedDataFlag, because each value here must stay a constant expression.
 */
using Flag = GaltaVan.Profiler.Memory.ComparedDataFlag;

namespace GaltaVan.Profiler.Memory {
    internal static class ComparedDataFlagSets {
        /// <summary>
        /// Allocation counters only: the count and byte total of allocated instances.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag AllocationData = GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes;
        
        /// <summary>
        /// Allocation counts split by generation 0, 1 and 2, plus the large allocation count.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag GenerationAllocData = GaltaVan.Profiler.Memory.ComparedDataFlag.Gen0Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.Gen1Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.Gen2Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.LargeAllocs;
        
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag DisposeData = GaltaVan.Profiler.Memory.ComparedDataFlag.DisposedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.UndisposedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaUndisposedInstances;
        
        /// <summary>
        /// Live, allocated, leak and unreachable counters, without deltas, sizes or dispose data.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag BasicSnapshotData = GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.MemoryLeakInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableBytes;
        
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag LiveAndAllocatedData = GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes;
        
        /// <summary>
        /// Live counts plus MaxSize and MinSize; LiveSizeDeltaData below is this set with
        /// DeltaLiveInstances and DeltaLiveBytes added.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag LiveSizeData = GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.MaxSize | GaltaVan.Profiler.Memory.ComparedDataFlag.MinSize;
        
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag LiveSizeDeltaData = GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.MaxSize | GaltaVan.Profiler.Memory.ComparedDataFlag.MinSize;

        /// <summary>
        /// Widest set, written with the short Flag alias; any flag added to another set here must
        /// also be added to this one for AllData to keep covering them.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag AllData = Flag.LiveInstances | Flag.NewLiveInstances |
            Flag.RemovedLiveInstances | Flag.DeltaLiveInstances | Flag.LiveBytes | Flag.NewLiveBytes |
            Flag.RemovedLiveBytes | Flag.DeltaLiveBytes | Flag.MaxSize | Flag.MinSize | Flag.AllocatedInstances |
            Flag.AllocatedBytes | Flag.DisposedInstances | Flag.NewDisposedInstances |
            Flag.RemovedDisposedInstances | Flag.DeltaDisposedInstances | Flag.DisposedBytes |
            Flag.DeltaDisposedBytes | Flag.UndisposedInstances | Flag.DeltaUndisposedInstances |
            Flag.FinalizedInstances | Flag.DeltaFinalizedInstances | Flag.MemoryLeakInstances | Flag.DeltaMemoryLeakInstances
            | Flag.Gen0Allocs | Flag.Gen1Allocs | Flag.Gen2Allocs | Flag.LargeAllocs | Flag.UnreachableInstances
            | Flag.UnreachableBytes | Flag.PeakInstances | Flag.PeakBytes | Flag.CollectedInstances
            | Flag.CollectedBytes | Flag.ArrayUsage | Flag.CombinedHeldInstances | Flag.CombinedHeldBytes;
    }
}
