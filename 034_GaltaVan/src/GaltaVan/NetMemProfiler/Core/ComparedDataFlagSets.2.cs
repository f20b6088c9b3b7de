/*
 * Groups ComparedDataFlag values into fixed combinations held as compile-time constants, so
 * callers can pass or test a whole group of compared values at once instead of OR-ing the members
 * each time. Several sets overlap, and any value can be checked against a set with a bitwise AND.
 */
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Core
{
    /// <summary>
    /// Holds only const members, so it has no state and no initialization order to respect.
    /// </summary>
    internal static class ComparedDataFlagSets
    {
        /// <summary>
        /// Both SummaryFlags and LiveAndAllocatedFlags repeat these two members literally, so a
        /// change here does not carry over to those sets.
        /// </summary>
        internal const ComparedDataFlag AllocationFlags = ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes;
        /// <summary>
        /// Shares no members with AllocationFlags.
        /// </summary>
        internal const ComparedDataFlag GenerationAllocationFlags = ComparedDataFlag.Gen0Allocs | ComparedDataFlag.Gen1Allocs | ComparedDataFlag.Gen2Allocs | ComparedDataFlag.LargeAllocs;

        /// <summary>
        /// Leaves out DisposedBytes and the other disposed deltas that AllFlags includes.
        /// </summary>
        internal const ComparedDataFlag DisposeFlags = ComparedDataFlag.DisposedInstances | ComparedDataFlag.UndisposedInstances | ComparedDataFlag.DeltaUndisposedInstances;
        /// <summary>
        /// Equals LiveAndAllocatedFlags plus MemoryLeakInstances, UnreachableInstances and
        /// UnreachableBytes.
        /// </summary>
        internal const ComparedDataFlag SummaryFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes | ComparedDataFlag.MemoryLeakInstances | ComparedDataFlag.UnreachableInstances | ComparedDataFlag.UnreachableBytes;
        internal const ComparedDataFlag LiveAndAllocatedFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes;
        internal const ComparedDataFlag LiveAndSizeFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize;
        /// <summary>
        /// Equals LiveAndSizeFlags plus DeltaLiveInstances and DeltaLiveBytes.
        /// </summary>
        internal const ComparedDataFlag LiveDeltaAndSizeFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.DeltaLiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.DeltaLiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize;


        /// <summary>
        /// Lists each member directly rather than combining the sets above, so a new
        /// ComparedDataFlag member is only included if it is added here by hand.
        /// </summary>
        internal const ComparedDataFlag AllFlags =
            ComparedDataFlag.LiveInstances | ComparedDataFlag.NewLiveInstances | ComparedDataFlag.RemovedLiveInstances | ComparedDataFlag.DeltaLiveInstances |
            ComparedDataFlag.LiveBytes | ComparedDataFlag.NewLiveBytes | ComparedDataFlag.RemovedLiveBytes | ComparedDataFlag.DeltaLiveBytes |
            ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize |
            ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes |
            ComparedDataFlag.DisposedInstances | ComparedDataFlag.NewDisposedInstances | ComparedDataFlag.RemovedDisposedInstances | ComparedDataFlag.DeltaDisposedInstances |
            ComparedDataFlag.DisposedBytes | ComparedDataFlag.DeltaDisposedBytes | ComparedDataFlag.UndisposedInstances | ComparedDataFlag.DeltaUndisposedInstances |
            ComparedDataFlag.FinalizedInstances | ComparedDataFlag.DeltaFinalizedInstances |
            ComparedDataFlag.MemoryLeakInstances | ComparedDataFlag.DeltaMemoryLeakInstances |
            ComparedDataFlag.Gen0Allocs | ComparedDataFlag.Gen1Allocs | ComparedDataFlag.Gen2Allocs | ComparedDataFlag.LargeAllocs |
            ComparedDataFlag.UnreachableInstances | ComparedDataFlag.UnreachableBytes |
            ComparedDataFlag.PeakInstances | ComparedDataFlag.PeakBytes | ComparedDataFlag.CollectedInstances | ComparedDataFlag.CollectedBytes | ComparedDataFlag.ArrayUsage |
            ComparedDataFlag.CombinedHeldInstances | ComparedDataFlag.CombinedHeldBytes;
    }
}
