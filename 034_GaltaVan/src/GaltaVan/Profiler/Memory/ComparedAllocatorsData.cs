using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The result of ProfilerComparison.GetAllComparedAllocatorsAsync: the compared allocators of
    /// the comparison, keyed by function (and, for the hierarchical view, by assembly, namespace,
    /// type and module).
    /// </summary>
    public class ComparedAllocatorsData
    {
        internal ComparedAllocatorsData(IDictionary<object, ComparedAllocator> allocators)
        {
            this.RetrievedAllocatorsDictionary = allocators;
        }

        public IDictionary<object, ComparedAllocator> RetrievedAllocatorsDictionary { get; private set; }
    }
}
