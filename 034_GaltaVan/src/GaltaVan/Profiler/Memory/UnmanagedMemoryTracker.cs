using System;

using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Reads a process's memory regions and working set into memory entries and statistics.
    /// The Windows memory reader (UnmanagedMemoryTrackerWin.cs) is not in this build, so every
    /// read reports an UnmanagedMemoryTrackerException, which the callers show as "no memory
    /// data".
    /// </summary>
    public class UnmanagedMemoryTracker
    {
        private const string NoReaderMessage = "Failed to retrieve the memory information of the process.";

        private readonly ProcessInfo process;
        private readonly ProfiledProcess profiledProcess;

        public UnmanagedMemoryTracker(ProcessInfo process, ProfiledProcess profiledProcess)
        {
            this.process = process;
            this.profiledProcess = profiledProcess;
        }

        /// <summary>
        /// Null until the memory of the process has been read.
        /// </summary>
        public NativeMemoryStatistics MemoryStatistics { get; private set; }

        public MemoryEntry[] GetPhysicalMemoryInfo()
        {
            throw new UnmanagedMemoryTrackerException(NoReaderMessage);
        }

        public MemoryEntry[] GetCommittedMemoryInfo()
        {
            throw new UnmanagedMemoryTrackerException(NoReaderMessage);
        }
    }
}
