/*
 * Names the columns compared between memory snapshots, numbered from zero in declaration order.
 * Each member's value n is the bit position of the ComparedDataFlag member with the same name. For
 * example, MaxSize is 8 and its flag is 1 << 8 = 256. Inserting a member here shifts every later
 * value out of line with those flags.
 */
namespace GaltaVan.Profiler.Memory
{
	public enum ComparedDataField
	{
		LiveInstances,
		NewLiveInstances,
		RemovedLiveInstances,
		DeltaLiveInstances,

		LiveBytes,
		NewLiveBytes,
		RemovedLiveBytes,
		DeltaLiveBytes,

		MaxSize,
		MinSize,
		AllocatedInstances,
		AllocatedBytes,

		DisposedInstances,
		NewDisposedInstances,
		RemovedDisposedInstances,
		DeltaDisposedInstances,
		DisposedBytes,
		DeltaDisposedBytes,

		UndisposedInstances,
		DeltaUndisposedInstances,

		FinalizedInstances,
		DeltaFinalizedInstances,

		MemoryLeakInstances,
		DeltaMemoryLeakInstances,
    
		// Collection counts
		Gen0Allocs,
		Gen1Allocs,
		Gen2Allocs,
		LargeAllocs,

        // Unreachable
        UnreachableInstances,
        UnreachableBytes,

        PeakInstances,
        PeakBytes,

        CollectedInstances,
        CollectedBytes,

        ArrayUsage,
        CombinedHeldInstances,
        CombinedHeldBytes
	}
}
