/*
 * Declares the navigation contract for a memory snapshot view: showing details for type instances,
 * types, instance filters, unmanaged resource instances and resources, plus source documents,
 * memory-leak information and memory assertions. Every details method takes the same two flags,
 * switchView and addToHistory. Each details method comes in a pair, where the second overload also
 * takes a collection of items to navigate among. The interface holds no state; implementers decide
 * what the flags do.
 */
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.ResourceTracker;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
    public interface ISnapshotNavigator
	{
        void ShowTypeInstanceDetails(TypeInstanceId instance, bool switchView, bool addToHistory);

        void ShowTypeInstanceDetails(TypeInstanceId instanceId, TypeInstanceIdCollection navigationInstances, bool switchView, bool addToHistory);

        void ShowTypeDetails(ManagedType type, bool switchView, bool addToHistory);

        void ShowTypeDetails(ManagedType selectedType, ICollection<ManagedType> navigationTypes, bool switchView, bool addToHistory);

        /// <summary>
        /// Unlike the other details methods, this one accepts a null filter and returns a nullable
        /// AsyncOp, so callers must handle a null result.
        /// </summary>
        AsyncOp? ShowFilterDetails(TypeInstancesFilterDefinition? filter, bool switchView, bool addToHistory);

        AsyncOp? ShowFilterDetails(TypeInstancesFilterDefinition? filter, ICollection<TypeInstancesFilterDefinition> navigationFilters, bool switchView, bool addToHistory);

        void ShowResourceInstanceDetails(ResourceInstanceId instance, bool switchView, bool addToHistory);

        void ShowResourceInstanceDetails(ResourceInstanceId selectedInstance, ResourceInstanceIdCollection navigationInstances, bool switchView, bool addToHistory);

        void ShowResourceDetails(UnmanagedResource resource, bool switchView, bool addToHistory);

        void ShowResourceDetails(UnmanagedResource resource, UnmanagedResourceCollection navigationResources, bool switchView, bool addToHistory);


        /// <summary>
        /// Reported separately from the two source methods below, which take a document name, and
        /// in ShowSourceDocument also a line number.
        /// </summary>
        bool CanShowSource { get; }

        void ShowSourceDocument(string documentName, int sourceLine);

        void ShowSource(string documentName);


        void ShowMemoryLeakInformation(TypeInstanceId instanceId);

        void ShowMemoryAssertions(IReadOnlyList<MemoryLeak> memoryAssertions);

    }
}
