using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Selects the allocations that a call stack or allocator retrieval counts: the managed type
    /// instances through <see cref="TypeFilter"/> and the unmanaged resource instances through
    /// <see cref="ResourceFilter"/>. A null filter includes everything of its kind.
    /// </summary>
    public class TypeAndResourceFilter
    {
        private readonly ITypeInstancesFilter typeFilter;
        private readonly IResourceInstancesFilter resourceFilter;

        /// <summary>
        /// Includes all managed allocations, all native (resource) allocations, both or none.
        /// </summary>
        public TypeAndResourceFilter(bool includeManagedAllocations, bool includeNativeAllocations)
        {
            this.typeFilter = includeManagedAllocations ? null : A.NoInstancesFilter.Instance;
            this.resourceFilter = includeNativeAllocations ? null : A.NoInstancesFilter.Instance;
        }

        /// <summary>
        /// Includes the managed instances that typeFilter includes, and no resource instances.
        /// </summary>
        public TypeAndResourceFilter(ITypeInstancesFilter typeFilter)
        {
            this.typeFilter = typeFilter;
            this.resourceFilter = A.NoInstancesFilter.Instance;
        }

        /// <summary>
        /// Includes the instances of one unmanaged resource, and no managed instances.
        /// </summary>
        public TypeAndResourceFilter(ProfilerComparison comparison, UnmanagedResource resource)
        {
            this.typeFilter = A.NoInstancesFilter.Instance;
            this.resourceFilter = new SingleResourceInstancesFilter(comparison, resource);
        }

        public ITypeInstancesFilter TypeFilter
        {
            get { return this.typeFilter; }
        }

        public IResourceInstancesFilter ResourceFilter
        {
            get { return this.resourceFilter; }
        }
    }
}
