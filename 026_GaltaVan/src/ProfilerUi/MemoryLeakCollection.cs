/*
 * Wraps an array of MemoryLeak values; Leaks returns the stored array itself rather than a copy.
 */
using GaltaVan.Profiler.Memory;

namespace ProfilerUi {
    public sealed class MemoryLeakCollection {
        private MemoryLeak[] leaks;

        public MemoryLeakCollection(MemoryLeak[] leaks) {
            this.leaks = leaks;
        }

        public MemoryLeak[] Leaks {
            get {
                return leaks;
            }
        }
    }   // MemoryLeakCollection
}   // ProfilerUi
