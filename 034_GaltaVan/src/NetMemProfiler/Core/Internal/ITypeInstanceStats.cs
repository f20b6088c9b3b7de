/*
 * Read-only per-type statistics: current instance count and bytes, new count and bytes, a removed
 * count with no byte total, a maximum count and raw type flags.
 */
using GaltaVan.Metadata.Managed;

namespace NetMemProfiler.Core.Internal
{
    internal interface ITypeInstanceStats
    {
        ManagedTypeId TypeId { get; }

        uint TypeFlags { get; }
        int InstanceCount { get; }
        long InstanceBytes { get; }
        int NewInstanceCount { get; }
        long NewInstanceBytes { get; }
        int RemovedInstanceCount { get; }
        int MaxInstanceCount { get; }
    }
}
