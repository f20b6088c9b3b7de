/*
 * A filter that answers no to every inclusion question. Each type, instance and allocation check
 * returns false or PartialTypeCallStackFlags.None, IsTypeExcluded returns true, and Definition is
 * null. The class keeps no state, so BeginFiltering and EndFiltering do nothing and can be called
 * in any order, or not at all. One shared object, Instance, is enough for every caller.
 */
#pragma warning disable CS1591

#region Using Directives

using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using GaltaVan.Profiler;

#endregion

namespace A
{
    internal class NoInstancesFilter : GaltaVan.Profiler.Memory.IResourceInstancesFilter, GaltaVan.Profiler.Memory.ITypeInstancesFilter
    {
        public NoInstancesFilter() { }

        /// <summary>
        /// Because no call changes the object, this single instance can be handed out wherever an
        /// empty filter is needed.
        /// </summary>
        internal static readonly NoInstancesFilter Instance = new NoInstancesFilter();

        public GaltaVan.Profiler.Memory.PartialTypeCallStackFlags AllocationsIncluded => GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.None;

        /// <summary>
        /// No definition object stands behind this filter.
        /// </summary>
        public GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition Definition => null;

        public bool IsAnyInstanceIncluded => false;

        public bool IsAnyTypeIncluded => false;

        /// <summary>
        /// This is the bool form of AllocationsIncluded that IResourceInstancesFilter asks for; the
        /// public property of the same name answers the type-filter interface with a flags value
        /// instead.
        /// </summary>
        bool GaltaVan.Profiler.Memory.IResourceInstancesFilter.AllocationsIncluded => false;

        public bool AppendInstancesHash(GaltaVan.IO.HashBuilder hashBuilder)
        {
            // Returns true without writing anything into hashBuilder.
            return true;
        }

        public void BeginFiltering() { }

        public void EndFiltering() { }

        public GaltaVan.Profiler.Memory.PartialTypeCallStackFlags IsAllocationIncluded(GaltaVan.Metadata.Managed.ManagedType type, GaltaVan.Profiler.CallStack callStack, GaltaVan.Profiler.Memory.CompactComparedInfo partialCallStackInfo)
        {
            return GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.None;
        }

        public bool IsAllocationIncluded(GaltaVan.Metadata.Native.UnmanagedResource type, GaltaVan.Profiler.CallStack callStack, GaltaVan.Profiler.Memory.CompactComparedInfo partialCallStackInfo)
        {
            return false;
        }

        public bool IQ(GaltaVan.Profiler.Memory.TypeInstanceId instanceId)
        {
            return false;
        }

        public bool IsInstanceIncluded(GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceId)
        {
            return false;
        }

        public bool IsInstanceIncluded(GaltaVan.Profiler.Memory.TypeInstanceId instanceId, GaltaVan.Metadata.Managed.ManagedType type, GaltaVan.Profiler.CallStack callStack, int generation)
        {
            return false;
        }

        public bool IsTypeExcluded(GaltaVan.Metadata.Managed.ManagedType type)
        {
            // Answers true here and false in IsTypeIncluded, so the two questions never give
            // conflicting answers for any type.
            return true;
        }

        public bool IsTypeIncluded(GaltaVan.Metadata.Managed.ManagedType type)
        {
            return false;
        }
    }
}
