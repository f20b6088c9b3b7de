/*
 * Memory categories with explicit values, contiguous from 0 to 39, with Unknown at -1. Reachable 0
 * to 3, Overhead 6 to 9, Unreachable 15 to 18 and Reserved 29 to 32 each list Gen0, Gen1, Gen2 and
 * Large in that order.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    public enum MemoryType
    {
        Unknown = -1,

		Gen0Reachable = 0, 

		Gen1Reachable = 1, 

		Gen2Reachable = 2, 

		LargeReachable = 3, 

		ManagedOverhead = 4, 

		ManagedExtra = 5, 

		Gen0Overhead = 6, 

		Gen1Overhead = 7, 

		Gen2Overhead = 8, 

		LargeOverhead = 9, 

		UnmanagedHeapRegion = 10, 

		UnmanagedData = 11, 

		Code = 12, 

		System = 13, 

		ProfilerData = 14, 

        Gen0Unreachable = 15,

        Gen1Unreachable = 16,

        Gen2Unreachable = 17,

        LargeUnreachable = 18,

        Jit = 19,

        RuntimeHeap = 20, 
        
        UnmanagedHeapData = 21,

        UnmanagedHeapOverhead = 22,

        TrackedMemoryResource = 23, 
        
        TrackedAssociatedMemoryResource = 24,

		ManagedThreadStack = 25,

		UnmanagedThreadStack = 26,

        ProfilerInducedData = 27,

        Reserved = 28,

        Gen0Reserved = 29,

        Gen1Reserved = 30,

        Gen2Reserved = 31,

        LargeReserved = 32,

        ManagedReserved = 33,

        Free = 34,

        FreeOrReserved = 35,

        /// <summary>
        /// The pinned kinds come after the generation groups, at 36 to 39, in the same Reachable,
        /// Overhead, Unreachable, Reserved order.
        /// </summary>
        PinnedReachable = 36,

        PinnedOverhead = 37,

        PinnedUnreachable = 38,

        PinnedReserved = 39
    }
}
