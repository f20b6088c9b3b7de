using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// One block of a process's memory, physical or committed: its kind and its size in bytes.
    /// </summary>
    public class MemoryEntry
    {
        public MemoryEntry(MemoryType type, long size)
        {
            this.Type = type;
            this.Size = size;
        }

        public MemoryType Type { get; }

        public long Size { get; }
    }
}
