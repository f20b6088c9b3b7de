/*
 * Drives a type/filter/resource list view in a snapshot comparison. Lifecycle hooks recompute
 * included allocations, refresh the view or rebuild the allocator list, depending on which event
 * occurred. Filter kinds decide from instance counts whether a type or resource row qualifies,
 * with resources lacking disposal, leak and unreachable states. Selection helpers turn the
 * selected list items into arrays of types, filter definitions or resources. Both the type list
 * and the filter list get their own handlers for the detail command.
 */
using System;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace App.Views
{
    internal sealed partial class TypeFilterPresenter : ComparisonPresenter, ITypesAndNamespacesPresenter, IBrowserPresenter, IDisposable
    {
        /// <summary>
        /// Nine display labels for the instance filter choices tested in MatchesFilter.
        /// </summary>
        private static readonly string[] filterKindNames = new string[]
        {
            "All",
            "With additional instances (delta > 0)",
            "With new or removed instances",
            "With allocated instances",
            "With live instances",
            "With live and/or allocated instances",
            "With disposed and/or undisposed instances",
            "With potential memory leak instances",
            "With unreachable instances"
        };

        /// <summary>
        /// A session change recomputes only the included allocations.
        /// </summary>
        protected internal override void SessionChanged()
        {
            UpdateIncludedAllocations();
        }

        /// <summary>
        /// A comparison change runs three steps in order: included allocations, then the view, then
        /// the allocator list.
        /// </summary>
        protected internal override void OnComparisonChanged()
        {
            UpdateIncludedAllocations();

            RefreshViewSync();

            RefreshAllocatorListSync();
        }

        /// <summary>
        /// Activation rebuilds only the allocator list. A preference change refreshes only the
        /// view, and loading recomputes only the included allocations.
        /// </summary>
        protected internal override void OnActivated()
        {

            RefreshAllocatorListSync();
        }

        protected internal override void PreferencesChanged()
        {
            RefreshViewSync();
        }

        protected internal override void OnLoaded()
        {
            UpdateIncludedAllocations();
        }

        #region ITypesAndNamespacesPresenter Members

        /// <summary>
        /// Passes through to typeInfoList without keeping its own state.
        /// </summary>
        public bool ComparisonSnapshot
        {
            get
            {
                return typeInfoList.ComparisonSnapshot;
            }
            set
            {
                typeInfoList.ComparisonSnapshot = value;
            }
        }

        #endregion

        private void Filter_DataChanged(object sender, EventArgs args)
        {
            RefreshViewSync();
        }

        /// <summary>
        /// Each filter kind is a test on instance counts. For example, a type with 0 live and 3
        /// allocated instances passes LiveOrAllocatedInstances and AllocatedInstances, but fails
        /// LiveInstances and AdditionalInstances. A kind not listed falls through to false.
        /// </summary>
        private bool MatchesFilter(ComparedSingleTypeInfo typeInfo, InstanceFilterKind filterKind)
        {
            switch (filterKind)
            {
                case InstanceFilterKind.All:
                    return true;
                case InstanceFilterKind.LiveInstances:
                    return typeInfo.LiveInstancesCount > 0;
                case InstanceFilterKind.LiveOrAllocatedInstances:
                    return typeInfo.LiveInstancesCount > 0 || typeInfo.AllocatedInstancesCount > 0;
                case InstanceFilterKind.AdditionalInstances:
                    return typeInfo.DeltaLiveInstancesCount > 0;
                case InstanceFilterKind.NewOrRemovedInstances:
                    // New and removed counts are used when snapshots are not being compared or
                    // instance identities exist. Otherwise any nonzero delta qualifies: a delta of
                    // −2 passes, while a delta of 0 fails even if instances were replaced.
                    if (!IsComparingSnapshots || HasInstanceIdentities)
                    {
                        return typeInfo.NewLiveInstancesCount > 0 || typeInfo.RemovedLiveInstancesCount > 0;
                    }
                    return typeInfo.DeltaLiveInstancesCount != 0;
                case InstanceFilterKind.AllocatedInstances:
                    return typeInfo.AllocatedInstancesCount > 0;
                case InstanceFilterKind.DisposedOrUndisposedInstances:
                    return typeInfo.DisposedInstancesCount > 0 || typeInfo.UndisposedInstancesCount > 0;
                case InstanceFilterKind.PotentialMemoryLeakInstances:
                    return typeInfo.MemoryLeakInstancesCount > 0;
                case InstanceFilterKind.UnreachableInstances:
                    return typeInfo.UnreachableInstancesCount > 0;
            }
            return false;
        }

        /// <summary>
        /// Resources have no disposal or leak state, so those kinds always reject.
        /// UnreachableInstances has no case and falls to false. NewOrRemovedInstances always uses
        /// the new and removed counts, unlike the type filter.
        /// </summary>
        private bool MatchesResourceFilter(ComparedResourceInfo resourceInfo, InstanceFilterKind filterKind)
        {
            switch (filterKind)
            {
                case InstanceFilterKind.All:
                    return true;
                case InstanceFilterKind.LiveInstances:
                    return resourceInfo.LiveInstancesCount > 0;
                case InstanceFilterKind.LiveOrAllocatedInstances:
                    return resourceInfo.LiveInstancesCount > 0 || resourceInfo.AllocatedInstancesCount > 0;
                case InstanceFilterKind.AdditionalInstances:
                    return resourceInfo.DeltaLiveInstancesCount > 0;
                case InstanceFilterKind.NewOrRemovedInstances:
                    return resourceInfo.NewLiveInstancesCount > 0 || resourceInfo.RemovedLiveInstancesCount > 0;
                case InstanceFilterKind.AllocatedInstances:
                    return resourceInfo.AllocatedInstancesCount > 0;
                case InstanceFilterKind.DisposedOrUndisposedInstances:
                    return false;
                case InstanceFilterKind.PotentialMemoryLeakInstances:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// The same ShowPerspectiveDetails command is bound on both lists, each with its own
        /// execute and update handlers.
        /// </summary>
        private void RegisterCommandBindings()
        {
            typeInfoList.CommandBindings.Add(new UICommandBinding(ItemCommands.ShowPerspectiveDetails, new ProcessUICommandEventHandler(this.ShowTypeDetails), new UpdateUICommandEventHandler(this.UpdateShowTypeDetails)));
            filterInfoList.CommandBindings.Add(new UICommandBinding(ItemCommands.ShowPerspectiveDetails, new ProcessUICommandEventHandler(ShowFilterDetails), new UpdateUICommandEventHandler(this.UpdateShowFilterDetails)));
        }

        /// <summary>
        /// Works in two passes: first count the type items, then fill an array of exactly that
        /// size. When ignoreOtherItems is false, any non-type item returns null; when true, such
        /// items are skipped. For example, [type, filter, type] yields two types with true and null
        /// with false, and an empty input yields an empty array.
        /// </summary>
        private static ManagedType[] GetSelectedTypes(object[] items, bool ignoreOtherItems)
        {
            int count = 0;
            foreach (object item in items)
            {
                if (item is ComparedSingleTypeInfo)
                {
                    count++;
                }
                else if (!ignoreOtherItems)
                {
                    return null;
                }
            }

            ManagedType[] types = new ManagedType[count];
            int index = 0;
            foreach (object item in items)
            {
                ComparedSingleTypeInfo typeInfo = item as ComparedSingleTypeInfo;
                if (typeInfo != null)
                {
                    types[index++] = typeInfo.TypeInfo;
                }
            }
            return types;
        }

        /// <summary>
        /// Follows the same two-pass rule as GetSelectedTypes, but collects each filter item's
        /// Filter.Definition.
        /// </summary>
        private static TypeInstancesFilterDefinition[] GetSelectedFilterDefinitions(object[] items, bool ignoreOtherItems)
        {
            int count = 0;
            foreach (object item in items)
            {
                if (item is ComparedFilterInfo)
                {
                    count++;
                }
                else if (!ignoreOtherItems)
                {
                    return null;
                }
            }

            TypeInstancesFilterDefinition[] definitions = new TypeInstancesFilterDefinition[count];
            int index = 0;
            foreach (object item in items)
            {
                ComparedFilterInfo filterInfo = item as ComparedFilterInfo;
                if (filterInfo != null)
                {
                    definitions[index++] = filterInfo.Filter.Definition;
                }
            }
            return definitions;
        }

        /// <summary>
        /// Follows the same two-pass rule, collecting each resource item's Resource.
        /// </summary>
        private static UnmanagedResource[] GetSelectedResources(object[] items, bool ignoreOtherItems)
        {
            int count = 0;
            foreach (object item in items)
            {
                if (item is ComparedResourceInfo)
                {
                    count++;
                }
                else if (!ignoreOtherItems)
                {
                    return null;
                }
            }

            UnmanagedResource[] resources = new UnmanagedResource[count];
            int index = 0;
            foreach (object item in items)
            {
                ComparedResourceInfo resourceInfo = item as ComparedResourceInfo;
                if (resourceInfo != null)
                {
                    resources[index++] = resourceInfo.Resource;
                }
            }
            return resources;
        }

        /// <summary>
        /// Keeps only single-type entries in list order and skips any other instance-set info.
        /// Returns an empty array when none are present.
        /// </summary>
        internal ComparedSingleTypeInfo[] GetSingleTypeInfos()
        {
            List<ComparedSingleTypeInfo> typeInfos = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo info in typeInfoList.GetItems())
            {
                ComparedSingleTypeInfo typeInfo = info as ComparedSingleTypeInfo;
                if (typeInfo != null)
                {
                    typeInfos.Add(typeInfo);
                }
            }
            return typeInfos.ToArray();
        }
    }
}
