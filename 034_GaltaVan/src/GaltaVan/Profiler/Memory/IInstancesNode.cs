/*
 * Describes a graph node that stands for managed instances: a single type and instance, the full
 * instance list and count, an optional byte total, and collapsed per-type data.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;


namespace GaltaVan.Profiler.Memory
{
    public interface IInstancesNode
    {
        ManagedType SingleType { get; }
        TypeInstanceId SingleInstance { get; }
        IEnumerable<TypeInstanceId> Instances { get; }

        int InstancesCount { get; }

        long? BytesCount { get; }

        IDictionary<ManagedType, CollapsedInstancesData> CollapsedTypes { get; }
    }
}
