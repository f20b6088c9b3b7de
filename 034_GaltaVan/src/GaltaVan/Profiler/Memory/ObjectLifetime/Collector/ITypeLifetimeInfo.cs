/*
 * Exposes read-only figures for one type: its ManagedTypeId and token, counts with long sizes for
 * live and collected instances, a new-instance count and a maximum generation.
 */
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Diagnostics.Contracts;
using System;

namespace GaltaVan.Profiler.Memory.ObjectLifetime.Collector
{
    internal interface ITypeLifetimeInfo
    {
        GaltaVan.Metadata.Managed.ManagedTypeId TypeId { get; }
        uint TypeToken { get; }

        int LiveCount { get; }

        long LiveSize { get; }

        int CollectedCount { get; }
        long CollectedSize { get; }

        int NewCount { get; }

        int MaxGeneration { get; }
    }
}
