/*
 * Drives the types and resources entries view: picks which filter sets the view offers, decides
 * per filter which type and resource rows pass, and sets up the details commands on the entries
 * and filters views. Presenter lifecycle calls reset session data, refresh entries or restart
 * issue analysis in different combinations. Helpers turn selected row objects into arrays of
 * managed types, filter definitions or unmanaged resources for the details commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.ComponentModel;
using GaltaVan.Collections;
using GaltaVan.Threading;
using GaltaVan.Profiler;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal sealed partial class TypesAndResourcesPresenter : ProfilerPresenter, ITypesAndResourcesPresenter, IProfilerPresenter, IDisposable
    {
        /// <summary>
        /// Nine fixed display labels for the entry filters, kept in this order.
        /// </summary>
        private static readonly string[] s_filterNames = new string[]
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

        private void HandleEntriesSettingsChanged(object sender, EventArgs e)
        {
            RefreshEntries();
        }

        public bool ShowFilters
        {
            get { return CommonView.ShowFilters; }
            set { CommonView.ShowFilters = value; }
        }

        private void UpdateAvailableFilters()
        {
            // Single snapshot views that are not real-time get the single snapshot filters;
            // real-time views and comparisons get the real-time or comparison filters, or the
            // memory leak ones below.
            EntriesFilter[] filters = IsRealTime ? _realTimeFilters : _comparisonFilters;
            // A single snapshot that is not real-time takes precedence over the memory leak filter
            // sets.
            bool isSingleSnapshotView = IsSingleSnapshot && !IsRealTime;
            if (isSingleSnapshotView)
            {
                filters = _singleSnapshotFilters;
            }
            else if (_comparison != null && _comparison.HasMemoryLeaks)
            {
                // When a comparison reports leaks, the leak filter sets replace the real-time and
                // comparison sets.
                filters = IsRealTime ? _realTimeMemoryLeakFilters : _memoryLeakFilters;
            }

            // The view is also told whether this is a single-snapshot view.
            CommonView.SetAvailableFilters(filters, isSingleSnapshotView);
        }

        /// <summary>
        /// Returns whether a type row passes the filter. Most cases need a count above zero, and
        /// any filter value not listed falls through to false.
        /// </summary>
        private bool IsTypeIncluded(ComparedSingleTypeInfo typeInfo, EntriesFilter filter)
        {
            switch (filter)
            {
                case EntriesFilter.All:
                    return true;
                case EntriesFilter.LiveInstances:
                    if (typeInfo.LiveInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.LiveOrAllocatedInstances:
                    if (typeInfo.LiveInstancesCount > 0 || typeInfo.AllocatedInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.AdditionalInstances:
                    // Only a growth counts: a delta of -3 fails this filter but passes
                    // NewOrRemovedInstances.
                    return typeInfo.DeltaLiveInstancesCount > 0;
                case EntriesFilter.NewOrRemovedInstances:
                    // Comparisons and real-time views use the new and removed counts. A plain
                    // single snapshot has nothing to compare against, so any non-zero delta counts
                    // instead.
                    if (!IsSingleSnapshot || IsRealTime)
                    {
                        if (typeInfo.NewLiveInstancesCount > 0 || typeInfo.RemovedLiveInstancesCount > 0)
                        {
                            return true;
                        }
                    }
                    else if (typeInfo.DeltaLiveInstancesCount != 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.AllocatedInstances:
                    if (typeInfo.AllocatedInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.DisposedOrUndisposedInstances:
                    if (typeInfo.DisposedInstancesCount > 0 || typeInfo.UndisposedInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.MemoryLeakInstances:
                    if (typeInfo.MemoryLeakInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.UnreachableInstances:
                    if (typeInfo.UnreachableInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns whether a resource row passes the filter. Unlike types, NewOrRemovedInstances
        /// has no single-snapshot fallback, and the disposed, memory leak and unreachable filters
        /// never match a resource.
        /// </summary>
        private bool IsResourceIncluded(ComparedResourceInfo resourceInfo, EntriesFilter filter)
        {
            switch (filter)
            {
                case EntriesFilter.All:
                    return true;
                case EntriesFilter.LiveInstances:
                    if (resourceInfo.LiveInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.LiveOrAllocatedInstances:
                    if (resourceInfo.LiveInstancesCount > 0 || resourceInfo.AllocatedInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.AdditionalInstances:
                    return resourceInfo.DeltaLiveInstancesCount > 0;
                case EntriesFilter.NewOrRemovedInstances:
                    if (resourceInfo.NewLiveInstancesCount > 0 || resourceInfo.RemovedLiveInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.AllocatedInstances:
                    if (resourceInfo.AllocatedInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case EntriesFilter.DisposedOrUndisposedInstances:
                    return false;
                case EntriesFilter.MemoryLeakInstances:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// ShowTypeDetails is bound on both views, each with its own handlers: on the filters view
        /// it is labelled and enabled as a filter details command.
        /// </summary>
        private void BindEntriesCommands()
        {
            CommonView.CommandBindings.Add(new UICommandBinding(
                ProfilerCallStackCommands.ShowTypeDetails,
                HandleMulticastShowTypeDetailsExecute,
                UpdateMulticastShowTypeDetailsState));
            CommonView.CommandBindings.Add(new UICommandBinding(
                    ProfilerCallStackCommands.ShowFilterDetails,
                    HandleShowFilterDetailsExecute,
                    UpdateShowFilterDetailsState));

            FiltersView.CommandBindings.Add(new UICommandBinding(
                ProfilerCallStackCommands.ShowTypeDetails,
                HandleShowTypeDetailsExecute,
                UpdateFiltersShowTypeDetailsState));
        }

        /// <summary>
        /// Chooses the label and enabled state of the details command from the selected instance
        /// set and the selected node.
        /// </summary>
        private void UpdateMulticastShowTypeDetailsState(object sender, UpdateUICommandEventArgs e)
        {
            e.Handled = true;
            bool hasTypeDetails = false;
            bool hasResourceDetails = false;
            GaltaVan.Profiler.Memory.ComparedInstanceSetInfo info = CommonView.SelectedInstanceSet;
            if (info is GaltaVan.Profiler.Memory.ComparedTypeInfo)
            {
                hasTypeDetails = true;
            }
            else if (info is GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo)
            {
                hasResourceDetails = true;
            }
            DispatchedAllocatorTreeNode dispatchedNode = CommonView.SelectedNode;
            
            // A selected node whose underlying node is a ComparedTypeInfo enables plain "Show
            // details" whatever the instance set is.
            if (dispatchedNode != null && dispatchedNode.UnderlyingNode is ComparedTypeInfo)
            {
                e.CommandUpdater.Text = "Show details";
                e.CommandUpdater.Enabled = true;
            }
            else if (ResourceTrackerEnabled)
            {
                // Since the selection is at most one kind, the flags differ only when it is a type
                // or a resource. When both are false, as with no selection, the combined label is
                // shown disabled.
                if (hasTypeDetails != hasResourceDetails)
                {
                    if (hasTypeDetails)
                    {
                        e.CommandUpdater.Text = "Show Type Details";
                        e.CommandUpdater.Enabled = true;
                    }
                    else
                    {
                        e.CommandUpdater.Text = "Show Resource Details";
                        e.CommandUpdater.Enabled = (info != null);
                    }
                }
                else
                {
                    e.CommandUpdater.Text = "Show Type/Resource Details";
                    e.CommandUpdater.Enabled = false;
                }
            }
            else
            {
                // Without the resource tracker only type selections enable the command.
                e.CommandUpdater.Text = "Show Type Details";
                e.CommandUpdater.Enabled = hasTypeDetails;
            }
            e.Handled = true;
        }

        private void UpdateFiltersShowTypeDetailsState(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Text = "Show Filter Details";
            // Enabled only while at least one filter is selected.
            e.CommandUpdater.Enabled = FiltersView.SelectedFilterCount > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Counts the matches first so the array can be sized exactly, then fills it in input
        /// order. With allowNull false any other element, null included, makes the whole result
        /// null; with allowNull true those are skipped, so [type, resource, type] gives two types
        /// and empty input gives an empty array.
        /// </summary>
        private static ManagedType[] GetTypeInfoArray(object[] objs, bool allowNull)
        {
            int actualCount = 0;
            foreach (object o in objs)
            {
                if (o is ComparedSingleTypeInfo)
                {
                    actualCount++;
                }
                else if (!allowNull)
                {
                    return null;
                }
            }

            int index = 0;
            ManagedType[] typeInfos = new ManagedType[actualCount];
            foreach (object o in objs)
            {
                ComparedSingleTypeInfo compType = o as ComparedSingleTypeInfo;
                if (compType != null)
                {
                    typeInfos[index++] = compType.TypeInfo;
                }
            }
            return typeInfos;
        }

        /// <summary>
        /// Same two-pass count-then-fill as GetTypeInfoArray, taking each ComparedFilterInfo's
        /// filter definition.
        /// </summary>
        static TypeInstancesFilterDefinition[] GetFilterArray(object[] objs, bool allowNull)
        {
            int actualCount = 0;
            foreach (object o in objs)
            {
                if (o is ComparedFilterInfo)
                {
                    actualCount++;
                }
                else if (!allowNull)
                {
                    return null;
                }
            }

            int index = 0;
            TypeInstancesFilterDefinition[] filters = new TypeInstancesFilterDefinition[actualCount];
            foreach (object o in objs)
            {
                ComparedFilterInfo compFilter = o as ComparedFilterInfo;
                if (compFilter != null)
                {
                    filters[index++] = compFilter.Filter.Definition;
                }
            }
            return filters;
        }

        /// <summary>
        /// Same two-pass count-then-fill as GetTypeInfoArray, taking each ComparedResourceInfo's
        /// resource.
        /// </summary>
        static UnmanagedResource[] GetResourceArray(object[] objs, bool allowNull)
        {
            int actualCount = 0;
            foreach (object o in objs)
            {
                if (o is ComparedResourceInfo)
                {
                    actualCount++;
                }
                else if (!allowNull)
                {
                    return null;
                }
            }

            int index = 0;
            UnmanagedResource[] resources = new UnmanagedResource[actualCount];
            foreach (object o in objs)
            {
                ComparedResourceInfo compResource = o as ComparedResourceInfo;
                if (compResource != null)
                {
                    resources[index++] = compResource.Resource;
                }
            }
            return resources;
        }

        /// <summary>
        /// A session change and session close only reset session data; activation also refreshes
        /// entries and restarts issue analysis.
        /// </summary>
        protected internal override void SessionChanged()
        {
            ResetSessionData();
        }

        protected internal override void OnActivated()
        {
            ResetSessionData();
            RefreshEntries();
            BeginAnalyzeIssues();
        }

        /// <summary>
        /// A new comparison changes the row counts, so entries are refreshed and issues analysed
        /// again.
        /// </summary>
        protected internal override void OnComparisonChanged()
        {
            RefreshEntries();
            BeginAnalyzeIssues();
        }

        protected internal override void PreferencesChanged()
        {
            RefreshEntries();
        }

        protected internal override void OnSessionClosed()
        {
            ResetSessionData();
        }

        internal ComparedInstanceSetInfo SelectedInstanceSet
        {
            get { return CommonView.SelectedInstanceSet; }
        }

        /// <summary>
        /// Returns only the selected sets that are single types, in selection order; resources and
        /// other sets are dropped, and with none selected the array is empty.
        /// </summary>
        internal ComparedSingleTypeInfo[] GetSelectedTypeInfos()
        {
            List<ComparedSingleTypeInfo> typeInfos = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo info in CommonView.GetSelectedInstanceSets())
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
