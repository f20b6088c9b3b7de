/*
 * Gives names to fixed combinations of ComparedDataFlag values, each built by OR-ing individual
 * flags, so other code can ask for a whole group of compared measures with one constant. The sets
 * overlap rather than split the flags between them. Allocations sits inside both
 * LeaksAndUnreachable and LiveAndAllocated, LiveAndSize sits inside LiveDeltaAndSize, and All
 * holds every flag used by the other sets. Because each set is const, its value is fixed at
 * compile time and copied into the code that uses it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace GaltaVan.NetMemProfiler.Core
{
    internal static class ComparedDataFlagSets
    {
        /// <summary>
        /// Allocation count and byte size; both flags also appear in LeaksAndUnreachable,
        /// LiveAndAllocated and All.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag Allocations = 
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes;

        /// <summary>
        /// The three per-generation allocation flags plus the large-allocation flag. It shares no
        /// flag with Allocations, so asking for both needs Allocations | GenerationAllocations.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag GenerationAllocations =
            GaltaVan.Profiler.Memory.ComparedDataFlag.Gen0Allocs |
            GaltaVan.Profiler.Memory.ComparedDataFlag.Gen1Allocs |
            GaltaVan.Profiler.Memory.ComparedDataFlag.Gen2Allocs |
            GaltaVan.Profiler.Memory.ComparedDataFlag.LargeAllocs;

        /// <summary>
        /// Disposed and undisposed instance counts plus the undisposed delta; the new, removed and
        /// delta disposed flags and the disposed byte counts are only in All.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag Disposal =
            GaltaVan.Profiler.Memory.ComparedDataFlag.DisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.UndisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaUndisposedInstances;

        /// <summary>
        /// The largest of the partial sets, with seven flags: LiveAndAllocated's four plus leak
        /// count, unreachable count and unreachable bytes.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag LeaksAndUnreachable =
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MemoryLeakInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableBytes;

        /// <summary>
        /// Live and allocated counts and bytes, with no deltas or size bounds.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag LiveAndAllocated =
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes;

        /// <summary>
        /// Live counts and bytes together with MaxSize and MinSize.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag LiveAndSize =
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MaxSize |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MinSize;

        /// <summary>
        /// LiveAndSize plus DeltaLiveInstances and DeltaLiveBytes, so (value &amp; LiveAndSize) ==
        /// LiveAndSize holds for any value that contains this set.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag LiveDeltaAndSize =
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MaxSize |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MinSize;

        /// <summary>
        /// Every flag named in the sets above, plus the new, removed and delta variants and the
        /// finalized, peak, collected, array-usage and combined-held flags. A flag left out of this
        /// list is not part of All.
        /// </summary>
        internal const GaltaVan.Profiler.Memory.ComparedDataFlag All =
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.NewLiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.RemovedLiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.NewLiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.RemovedLiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MaxSize |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MinSize |
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.NewDisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.RemovedDisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaDisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DisposedBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaDisposedBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.UndisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaUndisposedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.FinalizedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaFinalizedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.MemoryLeakInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaMemoryLeakInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.Gen0Allocs |
            GaltaVan.Profiler.Memory.ComparedDataFlag.Gen1Allocs |
            GaltaVan.Profiler.Memory.ComparedDataFlag.Gen2Allocs |
            GaltaVan.Profiler.Memory.ComparedDataFlag.LargeAllocs |
            GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.PeakInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.PeakBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.CollectedInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.CollectedBytes |
            GaltaVan.Profiler.Memory.ComparedDataFlag.ArrayUsage |
            GaltaVan.Profiler.Memory.ComparedDataFlag.CombinedHeldInstances |
            GaltaVan.Profiler.Memory.ComparedDataFlag.CombinedHeldBytes;
    }
}
