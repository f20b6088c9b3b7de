/*
 * A bit set of compared columns with one bit per ComparedDataField member, placed at that member's
 * value. The enum is long because its 37 members use bits 0 through 36.
 */
namespace GaltaVan.Profiler.Memory
{
	using System;
	using System.Runtime.CompilerServices;

	[Flags]
	public enum ComparedDataFlag : long
	{
		LiveInstances = 1,
		NewLiveInstances = 2,
		RemovedLiveInstances = 4,
		DeltaLiveInstances = 8,

		LiveBytes = 16,
		NewLiveBytes = 32,
		RemovedLiveBytes = 64,
		DeltaLiveBytes = 128,

		MaxSize = 256,
		MinSize = 512,

		AllocatedInstances = 1024,
		AllocatedBytes = 2048,
		DisposedInstances = 4096,
		NewDisposedInstances = 8192,
		RemovedDisposedInstances = 16384,
		DeltaDisposedInstances = 32768,
		DisposedBytes = 65536,
		DeltaDisposedBytes = 131072,

		UndisposedInstances = 262144,
		DeltaUndisposedInstances = 524288,

		FinalizedInstances = 1048576,
		DeltaFinalizedInstances = 2097152,

		MemoryLeakInstances = 1 << 22,
		DeltaMemoryLeakInstances = 1 << 23,

		// Collection counts
		Gen0Allocs = 1 << 24,
		Gen1Allocs = 1 << 25,
		Gen2Allocs = 1 << 26,
		LargeAllocs = 1 << 27,

		// Unreachable
		UnreachableInstances = 1 << 28,
		UnreachableBytes = 1 << 29,

		PeakInstances = 1 << 30,
		/// <summary>
		/// 1L keeps the shift in long. An int 1 &lt;&lt; 31 is -2147483648, and converting it to
		/// long would sign-extend and set bits 31 to 63.
		/// </summary>
		PeakBytes = 1L << 31,

		/// <summary>
		/// An int shift count is masked to five bits, so 1 &lt;&lt; 32 without L would give 1 and
		/// collide with LiveInstances.
		/// </summary>
		CollectedInstances = 1L << 32,
		CollectedBytes = 1L << 33,
		
		ArrayUsage = 1L << 34,
		CombinedHeldInstances = 1L << 35,
		CombinedHeldBytes = 1L << 36,
	}
}
