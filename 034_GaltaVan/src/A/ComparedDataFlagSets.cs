/*
 * Named compile-time masks of ComparedDataFlag values, each built by OR-ing single flags, so
 * callers can select or test a whole group of compared data with one value. The sets overlap
 * rather than split the flags: LiveDeltaWithSizeFlags is LiveWithSizeFlags plus DeltaLiveInstances
 * and DeltaLiveBytes, and AllFlags contains every flag used by the other sets here.
 */
using GaltaVan.Profiler.Memory;
namespace A {
	internal static class ComparedDataFlagSets {
		/// <summary>
		/// AllocationFlags is a subset of both LiveAndAllocatedFlags and LeakFlags, so a mask test
		/// against either also hits allocation flags.
		/// </summary>
		internal const ComparedDataFlag AllocationFlags = ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes;
		internal const ComparedDataFlag GenerationAllocationFlags = ComparedDataFlag.Gen0Allocs | ComparedDataFlag.Gen1Allocs | ComparedDataFlag.Gen2Allocs | ComparedDataFlag.LargeAllocs;
		internal const ComparedDataFlag DisposeFlags = ComparedDataFlag.DisposedInstances | ComparedDataFlag.UndisposedInstances | ComparedDataFlag.DeltaUndisposedInstances;
		/// <summary>
		/// LeakFlags is LiveAndAllocatedFlags plus MemoryLeakInstances, UnreachableInstances and
		/// UnreachableBytes; ANDing a value with LeakFlags is nonzero for any of these seven flags.
		/// </summary>
		internal const ComparedDataFlag LeakFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes | ComparedDataFlag.MemoryLeakInstances | ComparedDataFlag.UnreachableInstances | ComparedDataFlag.UnreachableBytes;
		internal const ComparedDataFlag LiveAndAllocatedFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes;
		internal const ComparedDataFlag LiveWithSizeFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize;
		internal const ComparedDataFlag LiveDeltaWithSizeFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.DeltaLiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.DeltaLiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize;
		/// <summary>
		/// The 37 flags are listed one by one rather than derived from the enum, so a member added
		/// to ComparedDataFlag is absent from AllFlags until it is also listed here.
		/// </summary>
		internal const ComparedDataFlag AllFlags = ComparedDataFlag.LiveInstances | ComparedDataFlag.NewLiveInstances | ComparedDataFlag.RemovedLiveInstances | ComparedDataFlag.DeltaLiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.NewLiveBytes | ComparedDataFlag.RemovedLiveBytes | ComparedDataFlag.DeltaLiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes | ComparedDataFlag.DisposedInstances | ComparedDataFlag.NewDisposedInstances | ComparedDataFlag.RemovedDisposedInstances | ComparedDataFlag.DeltaDisposedInstances | ComparedDataFlag.DisposedBytes | ComparedDataFlag.DeltaDisposedBytes | ComparedDataFlag.UndisposedInstances | ComparedDataFlag.DeltaUndisposedInstances | ComparedDataFlag.FinalizedInstances | ComparedDataFlag.DeltaFinalizedInstances | ComparedDataFlag.MemoryLeakInstances | ComparedDataFlag.DeltaMemoryLeakInstances | ComparedDataFlag.Gen0Allocs | ComparedDataFlag.Gen1Allocs | ComparedDataFlag.Gen2Allocs | ComparedDataFlag.LargeAllocs | ComparedDataFlag.UnreachableInstances | ComparedDataFlag.UnreachableBytes | ComparedDataFlag.PeakInstances | ComparedDataFlag.PeakBytes | ComparedDataFlag.CollectedInstances | ComparedDataFlag.CollectedBytes | ComparedDataFlag.ArrayUsage | ComparedDataFlag.CombinedHeldInstances | ComparedDataFlag.CombinedHeldBytes;
	}
}
