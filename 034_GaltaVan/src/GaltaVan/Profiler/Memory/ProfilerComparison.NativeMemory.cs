using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The native memory of the compared snapshots, as the native memory page shows it. No
    /// snapshot of this build holds native memory information (it would be read by the Windows
    /// memory reader, UnmanagedMemoryTrackerWin.cs, which is out), so every member gives null,
    /// which the page shows as "No memory data available".
    /// </summary>
    public partial class ProfilerComparison
    {
        public NativeMemoryStatistics NativeMemoryStatistics => null;

        public MemoryEntry[] GetPhysicalMemoryEntries() => null;

        public MemoryEntry[] GetCommittedMemoryEntries() => null;

        public MemoryEntry[] GetPhysicalMemoryDiffEntries() => null;

        public MemoryEntry[] GetCommittedMemoryDiffEntries() => null;
    }
}
