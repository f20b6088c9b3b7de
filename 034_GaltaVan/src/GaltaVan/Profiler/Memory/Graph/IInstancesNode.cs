/*
 * Contract for a graph node that groups type instances. It covers a membership test, a count, a
 * single instance, an optional byte total, and per-type collapsed data.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Memory.Graph
{
    public interface IInstancesNode
    {
        /// <summary>
        /// Nullable, so a node may have no byte total.
        /// </summary>
        Nullable<long> BytesCount { get; }
        IEnumerable<TypeInstanceId> Instances { get; }
        bool ContainsInstance(TypeInstanceId instanceId);

        int InstancesCount { get; }
        TypeInstanceId SingleInstance { get; }

        ManagedType GetSingleType(ProfilerComparison comparison);
        IDictionary<ManagedType, CollapsedInstancesData> GetCollapsedTypes(ProfilerComparison comparison);
    }
}
