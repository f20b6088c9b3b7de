using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Defines a filter for resource instances.
    /// </summary>
    public interface IResourceInstancesFilter
    {
        /// <summary>
        /// Determines whether a particular instance is included in the filter.
        /// </summary>
        /// <param name="instanceId">Id of the instance.</param>
        bool IsInstanceIncluded(GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceId);

        /// <summary>
        /// Gets whether any instances are included in the filter.
        /// </summary>
        /// <value>
        ///   <c>true</c> if any instance is included; otherwise, <c>false</c>.
        /// </value>
        bool IsAnyInstanceIncluded { get; }

        /// <summary>
        /// Determins whether allocations of the specific resource type with the specified callstack is included in the filter.
        /// </summary>
        bool IsAllocationIncluded(UnmanagedResource resource, CallStack callStack, CompactComparedInfo partialCallStackInfo);

        /// <summary>
        /// Gets whether any allocations are included in the filter.
        /// </summary>
        /// <value>
        ///   <c>true</c> if any allocation is included; otherwise, <c>false</c>.
        /// </value>
        bool AllocationsIncluded { get; }
    }
}
