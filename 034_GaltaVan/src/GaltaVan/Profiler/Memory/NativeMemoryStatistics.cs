using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Figures on a process's native and managed heap memory, in bytes. A null value was not
    /// measured (e.g. the managed heap figures of an unmanaged process).
    /// </summary>
    public class NativeMemoryStatistics
    {
        public long TotalPrivateCommittedMemory { get; internal set; }

        public long? ManagedHeapsSize { get; internal set; }

        public long? ManagedHeapsReachableSize { get; internal set; }

        public long? AvailableVirtualMemory { get; internal set; }

        public long? LargestManagedAlloc { get; internal set; }

        public long? LargestNativeAlloc { get; internal set; }

        public long? LargeHeapSize { get; internal set; }

        public long? LargeHeapReachableSize { get; internal set; }

        public int LargeHeapFragmentsCount { get; internal set; }

        public long? LohCommitteddWaste { get; internal set; }
    }
}
