/*
 * Holds the data recorded for one instance tied to an issue, a delegate that builds a value from
 * an instance id and inclusion flag, and an interface that maps type ids.
 */
using System;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory.Analysis
{
    internal struct IssueInstanceData
    {
        internal TypeInstanceId instanceId;
        internal CombinedIssueSource source;
        internal IssueLink[] links;
        internal object details;
    }

    internal delegate T InstanceFactoryDelegate<T>(TypeInstanceId instanceId, bool isIncluded);

    internal interface ITypeDataSource
    {
        bool IsManaged { get; }

        /// <summary>
        /// Converts a runtime type id to a managed type id and also returns the matching type
        /// object through the out parameter.
        /// </summary>
        ManagedTypeId TypeInstanceIdToManagedType(
            RuntimeTypeId runtimeTypeId,
            out ManagedType type);

        uint TypeInstanceIdToRuntimeType(uint typeInstanceId);

        uint RuntimeTypeToManagedType(uint typeTypeId);

        uint RuntimeTypeToUnmanagedType(
            uint typeTypeId,
            out UnmanagedResource unmanagedResource);
    }
}
