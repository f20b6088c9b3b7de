/*
 * Presents a comparison of snapshot data as one filtered list of compared types and unmanaged
 * resources, and keeps the view's filter controls and command states in step with the snapshot
 * session. UpdateComparisonData is the hub. It reads the session's filter flag, filter mode and
 * sort mode, runs types through FilterTypes and resources through FilterResources, and joins them
 * with types first. It then hands that array and the elapsed runtime to the data provider. The
 * event responders call it again, so the list is rebuilt from session state each time. The command
 * update handlers set which detail commands are enabled and how they are labelled, based on the
 * current selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

namespace Profiler.Views
{
    /// <summary>
    /// Presenter for the comparison of two snapshots.
    /// </summary>
    internal sealed partial class ComparisonPresenter : PresenterBase, IViewHost, IComparisonView, IDisposable
    {
        /// <summary>
        /// Runs once before the type is first used and fills the shared FilterModeNames array with
        /// the nine display labels of the filter modes.
        /// </summary>
        static ComparisonPresenter()
        {
            FilterModeNames = new string[]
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
        }

        #region Command callbacks

        /// <summary>
        /// Rebuilds the list, then copies the session's filter-enabled state onto the view's
        /// checkbox. The selected mode is pushed to the view only while filtering is on, so a
        /// disabled filter leaves the view's last selection shown.
        /// </summary>
        private void CopyItemPath(object obj, EventArgs e)
        {
            UpdateComparisonData();
            view.FilterEnabled = SnapshotSession.IsFilterEnabled();
            if (SnapshotSession.IsFilterEnabled())
            {
                view.SelectedFilterMode = SnapshotSession.GetFilterMode();
            }
        }

        /// <summary>
        /// Only rebuilds the list from the current session state; no session setting is changed
        /// here.
        /// </summary>
        private void WaitForInverseFilterTree(object obj, EventArgs e)
        {
            UpdateComparisonData();
        }

        /// <summary>
        /// Writes the view's checkbox state into the session; the list is not rebuilt directly
        /// here.
        /// </summary>
        private void ApplyFilterEnabled(object obj, EventArgs e)
        {
            SnapshotSession.SetFilterEnabled(view.FilterEnabled);
        }

        /// <summary>
        /// Resets the session mode to FilterMode.None, which ShowOnlyType and ShowOnlyResource
        /// treat as showing every item. The enabled flag is left unchanged.
        /// </summary>
        private void ClearFilterFlags(object obj, EventArgs e)
        {
            SnapshotSession.SetFilterMode(FilterMode.None);
        }

        /// <summary>
        /// Does nothing when there is no session. Choosing any mode other than None also ticks the
        /// view's filter checkbox, so picking a mode turns filtering on. Choosing None leaves the
        /// checkbox as it was.
        /// </summary>
        private void SetCompareMode(object obj, EventArgs e)
        {
            if (SnapshotSession != null)
            {
                SnapshotSession.SetFilterMode(view.SelectedFilterMode);
                if (SnapshotSession.GetFilterMode() != FilterMode.None)
                {
                    view.FilterEnabled = true;
                }
            }
        }

        /// <summary>
        /// Enables Find Duplicates when at least one selected item is a single type that the
        /// comparison reports as having potential duplicates. The as cast skips selected filters
        /// and resources. Enabled is only ever set to true here, never to false.
        /// </summary>
        private void FindDuplicatesUpdate(object obj, UpdateUICommandEventArgs e)
        {
            foreach (ComparedInstanceSetInfo item in ((InstanceSetSource)view).GetSelectedItems())
            {
                ComparedSingleTypeInfo typeInfo = item as ComparedSingleTypeInfo;
                if (typeInfo != null && SnapshotComparison.HasPotentialDuplicates(typeInfo.TypeInfo))
                {
                    e.CommandUpdater.Enabled = true;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sets the label and enabled state of Show Details. An active analysis result whose item
        /// is a compared type takes priority over the selection. Otherwise, when resources are
        /// included, exactly one of isType and isResource must hold. For example, a selected
        /// ComparedResourceInfo gives "Show Resource Details", while an empty selection makes both
        /// flags false and disables the command. Without resources, only a type selection enables
        /// it.
        /// </summary>
        private void ShowDetailsUpdate(object obj, UpdateUICommandEventArgs e)
        {
            e.Handled = true;
            bool isType = false;
            bool isResource = false;
            ComparedInstanceSetInfo selected = view.SelectedItem;
            // Because this is an if/else-if, the type test comes first, so an item matching both
            // classes counts as a type only.
            if (selected is ComparedTypeInfo)
            {
                isType = true;
            }
            else if (selected is ComparedResourceInfo)
            {
                isResource = true;
            }

            AnalysisResultHolder result = ((InstanceSetSource)view).ActiveResult;
            if (result != null && result.Item is ComparedTypeInfo)
            {
                e.CommandUpdater.Text = "Show details";
                e.CommandUpdater.Enabled = true;
                return;
            }

            if (includesResources)
            {
                if (isType != isResource)
                {
                    if (isType)
                    {
                        e.CommandUpdater.Text = "Show Type Details";
                        e.CommandUpdater.Enabled = true;
                    }
                    else
                    {
                        e.CommandUpdater.Text = "Show Resource Details";
                        e.CommandUpdater.Enabled = selected != null;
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
                e.CommandUpdater.Text = "Show Type Details";
                e.CommandUpdater.Enabled = isType;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Bound in BindCommands to the filter view's Show Details command. It labels that command
        /// "Show Filter Details" and enables it only when the filter view lists at least one
        /// filtered item.
        /// </summary>
        private void CopyItemPathUpdate(object obj, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Text = "Show Filter Details";
            e.CommandUpdater.Enabled = filterView.FilteredItemsCount > 0;
            e.Handled = true;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Passes straight through to the view, which holds the value; the presenter keeps no copy.
        /// </summary>
        public bool ShowPotentialLeaks
        {
            get
            {
                return view.ShowPotentialLeaks;
            }
            set
            {
                view.ShowPotentialLeaks = value;
            }
        }

        /// <summary>
        /// Picks the mode list the view offers and tells the view whether that list is restricted.
        /// Traced cases: a time-filtered single session gets timeFilteredFilterModes with
        /// restricted true. A dual session with leaks found gets dualSessionLeakFilterModes. A
        /// single, untimed session with no analysis result keeps singleSessionFilterModes.
        /// </summary>
        private void UpdateFilterModes()
        {
            // Dual sessions start from their own mode list; only a time-filtered single session
            // replaces it with the time-filtered list.
            FilterMode[] filterModes = DualSessions ? dualSessionFilterModes : singleSessionFilterModes;
            // A time-filtered single session always gets the restricted mode list, even when
            // leaks were found. Otherwise the leak mode lists are used when leaks were found.
            bool restrictedModes = isTimeFiltered && !DualSessions;
            if (restrictedModes)
            {
                filterModes = timeFilteredFilterModes;
            }
            else if (AnalysisResult != null && AnalysisResult.HasMemoryLeaks)
            {
                filterModes = DualSessions ? dualSessionLeakFilterModes : singleSessionLeakFilterModes;
            }
            view.SetFilterModes(filterModes, restrictedModes);
        }

        /// <summary>
        /// True when the session's sort mode is DisposablesOnly. FilterTypes and FilterResources
        /// read this for every item, so in that mode non-disposable types and every resource are
        /// dropped.
        /// </summary>
        private bool ShowOnlyDisposables
        {
            get
            {
                return SnapshotSession.GetSortMode() == SortMode.DisposablesOnly;
            }
        }

        /// <summary>
        /// The filter view binds RootPathCommands.ShowDetails to its own handlers,
        /// ShowFilterDetails and CopyItemPathUpdate, separately from the main view's binding of the
        /// same command.
        /// </summary>
        private void BindCommands()
        {
            view.CommandBindings.Add(new UICommandBinding(RootPathCommands.ShowDetails, new ProcessUICommandEventHandler(ShowDetails), new UpdateUICommandEventHandler(ShowDetailsUpdate)));
            view.CommandBindings.Add(new UICommandBinding(RootPathCommands.FindDuplicates, new ProcessUICommandEventHandler(FindDuplicates), new UpdateUICommandEventHandler(FindDuplicatesUpdate)));
            filterView.CommandBindings.Add(new UICommandBinding(RootPathCommands.ShowDetails, new ProcessUICommandEventHandler(ShowFilterDetails), new UpdateUICommandEventHandler(CopyItemPathUpdate)));
        }

        /// <summary>
        /// Uses two passes. The first counts ComparedSingleTypeInfo items so the array is sized
        /// exactly, and the second fills it in input order. With ignoreOtherItems false, any other
        /// item returns null: {type, resource} yields null, while with true it yields a one-element
        /// array. An empty input yields an empty array, not null.
        /// </summary>
        private static ManagedType[] GetTypes(object[] objs, bool ignoreOtherItems)
        {
            int cnt = 0;
            foreach (object obj in objs)
            {
                if (obj is ComparedSingleTypeInfo)
                    cnt++;
                else if (!ignoreOtherItems)
                    return null;
            }

            int i = 0;
            ManagedType[] interfaces = new ManagedType[cnt];
            foreach (object obj in objs)
            {
                ComparedSingleTypeInfo typeInfo = obj as ComparedSingleTypeInfo;
                if (typeInfo != null)
                    interfaces[i++] = typeInfo.TypeInfo;
            }

            return interfaces;
        }


        /// <summary>
        /// Follows the same two-pass pattern as GetTypes but collects the definitions of
        /// ComparedFilterInfo items. A mixed input gives null unless ignoreOtherItems is true.
        /// </summary>
        private static TypeInstancesFilterDefinition[] GetViews(object[] objs, bool ignoreOtherItems)
        {
            int cnt = 0;
            foreach (object obj in objs)
            {
                if (obj is ComparedFilterInfo)
                    cnt++;
                else if (!ignoreOtherItems)
                    return null;
            }

            int i = 0;
            TypeInstancesFilterDefinition[] views = new TypeInstancesFilterDefinition[cnt];
            foreach (object obj in objs)
            {
                ComparedFilterInfo typeInfo = obj as ComparedFilterInfo;
                if (typeInfo != null)
                    views[i++] = typeInfo.Filter.Definition;
            }

            return views;
        }

        /// <summary>
        /// Follows the same pattern for ComparedResourceInfo items and returns their resources.
        /// Null means the input held something other than resources and ignoreOtherItems was false.
        /// </summary>
        private static UnmanagedResource[] GetResources(object[] objs, bool ignoreOtherItems)
        {
            int cnt = 0;
            foreach (object obj in objs)
            {
                if (obj is ComparedResourceInfo)
                    cnt++;
                else if (!ignoreOtherItems)
                    return null;
            }

            int i = 0;
            UnmanagedResource[] resources = new UnmanagedResource[cnt];
            foreach (object obj in objs)
            {
                ComparedResourceInfo resourceInfo = obj as ComparedResourceInfo;
                if (resourceInfo != null)
                    resources[i++] = resourceInfo.Resource;
            }

            return resources;
        }


        /// <summary>
        /// Update the comparison data.
        /// </summary>
        private void UpdateComparisonData()
        {
            ComparedSingleTypeInfo[] types;

            // Types are filtered by ShowPseudoTypes as well as by the session mode; resources have
            // no pseudo-type rule.
            types = FilterTypes(
                    SnapshotComparison.GetComparedTypes(), ShowPseudoTypes);

            ComparedResourceInfo[] resources = this.FilterResources(
                                        SnapshotComparison.GetComparedResources());

            // Types fill the start of comparedItems and resources follow, so every index below
            // types.Length holds a type.
            comparedItems = new ComparedInstanceSetInfo[types.Length + resources.Length];
            types.CopyTo(comparedItems, 0);
            resources.CopyTo(comparedItems, types.Length);

            // The elapsed time is the current session's accumulated runtime minus the original
            // session's. For example, 130 s minus 100 s passes 30 seconds to the provider.
            TimeSpan timeSpan = this.CurrentSession.AccumulatedRuntime - this.originalSession.AccumulatedRuntime;
            // The provider's fields are set before AssignComparisonData, and all of it runs
            // between BeginUpdate and EndUpdate.
            view.BeginUpdate();
            dataProvider.timeBetweenSnapShots = timeSpan.TotalSeconds;
            dataProvider.m_dualSessions = DualSessions;
            dataProvider.AssignComparisonData(comparedItems);
            view.EndUpdate();

            // The applied mode is stored so that the presented filter mode is known.
            presentedCompareMode = this.SnapshotSession.GetFilterMode();
        }

        /// <summary>
        /// Decides whether one type is visible in a mode, and None shows all types. For
        /// NewAndRemovedLiveInstances, dual or untimed sessions use the new and removed counts. A
        /// time-filtered single session instead shows any nonzero delta: a delta of -3 shows, while
        /// 0 hides. LiveAndAllocatedInstances and unlisted modes fall through to false when nothing
        /// matches.
        /// </summary>
        private bool ShowOnlyType(ComparedSingleTypeInfo item, FilterMode compareMode)
        {
            switch (compareMode)
            {
                case FilterMode.None:
                    return true;
                case FilterMode.LiveInstances:
                    return  item.LiveInstancesCount != null && item.LiveInstancesCount > 0;
                case FilterMode.LiveAndAllocatedInstances:
                    if(item.LiveInstancesCount > 0 || item.AllocatedInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case FilterMode.AdditionalInstances:
                    return item.DeltaLiveInstancesCount > 0;
                case FilterMode.NewAndRemovedLiveInstances:
                    if (!isTimeFiltered || DualSessions)
                    {
                        return item.NewLiveInstancesCount > 0 || item.RemovedLiveInstancesCount > 0;
                    }
                    return item.DeltaLiveInstancesCount != 0;
                case FilterMode.AllocatedInstances:
                    return item.AllocatedInstancesCount > 0;
                case FilterMode.DisposedAndUndisposedInstances:
                    return item.DisposedInstancesCount > 0 || item.UndisposedInstancesCount > 0;
                case FilterMode.LeakedInstances:
                    return item.MemoryLeakInstancesCount > 0;
                case FilterMode.UnreachableInstances:
                    return item.UnreachableInstancesCount > 0;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Reads the mode only while filtering is enabled, so a stored mode is ignored while the
        /// checkbox is off. Each type must pass three checks in order: disposability when the sort
        /// mode demands it, the mode test, and not being a GC handle pseudo type unless pseudo
        /// types are shown. The result keeps the input order.
        /// </summary>
        private ComparedSingleTypeInfo[] FilterTypes(ComparedSingleTypeInfo[] types, bool showPseudoTypes)
        {
            ArrayList cmpedItems = new ArrayList();

            FilterMode compareMode;
            if (SnapshotSession.IsFilterEnabled())
                compareMode = this.SnapshotSession.GetFilterMode();
            else
                compareMode = FilterMode.None;

            foreach (ComparedSingleTypeInfo item in types)
            {
                if (ShowOnlyDisposables && !item.TypeInfo.IsDisposable)
                    continue;

                if (ShowOnlyType(item, compareMode))
                {
                    if (showPseudoTypes || !item.TypeInfo.IsGCHandlePseudoType)
                    {
                        cmpedItems.Add(item);
                    }
                }
            }
            ComparedSingleTypeInfo[] filteredTypes = new ComparedSingleTypeInfo[cmpedItems.Count];
            cmpedItems.CopyTo(filteredTypes, 0);
            return filteredTypes;

        }

        /// <summary>
        /// Resource counterpart of ShowOnlyType. Disposed, leak and unreachable modes always hide
        /// resources, so those modes leave only types in the list. NewAndRemovedLiveInstances
        /// ignores time filtering here.
        /// </summary>
        private bool ShowOnlyResource(ComparedResourceInfo item, FilterMode compareMode)
        {
            switch (compareMode)
            {
                case FilterMode.None:
                    return true;
                case FilterMode.LiveInstances:
                    return item.LiveInstancesCount != null && item.LiveInstancesCount > 0;
                case FilterMode.LiveAndAllocatedInstances:
                    if(item.LiveInstancesCount > 0 || item.AllocatedInstancesCount > 0)
                    {
                        return true;
                    }
                    break;
                case FilterMode.AdditionalInstances:
                    return item.DeltaLiveInstancesCount > 0;
                case FilterMode.NewAndRemovedLiveInstances:
                    return item.NewLiveInstancesCount > 0 || item.RemovedLiveInstancesCount > 0;
                case FilterMode.AllocatedInstances:
                    return item.AllocatedInstancesCount > 0;
                case FilterMode.DisposedAndUndisposedInstances:
                    return false;
                case FilterMode.LeakedInstances:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// In the DisposablesOnly sort mode no resource passes, so the list holds types only.
        /// Otherwise the session mode picks the resources, or None when filtering is off, and input
        /// order is kept.
        /// </summary>
        private ComparedResourceInfo[] FilterResources(ComparedResourceInfo[] resources)
        {
            ArrayList cmpedItems = new ArrayList();

            FilterMode compareMode;
            if (SnapshotSession.IsFilterEnabled())
                compareMode = this.SnapshotSession.GetFilterMode();
            else
                compareMode = FilterMode.None;

            foreach (ComparedResourceInfo item in resources)
            {
                if (!ShowOnlyDisposables && ShowOnlyResource(item, compareMode))
                {
                    cmpedItems.Add(item);
                }
            }

            ComparedResourceInfo[] filteredResources = new ComparedResourceInfo[cmpedItems.Count];
            cmpedItems.CopyTo(filteredResources, 0);
            return filteredResources;
        }

        #endregion

        #region Overridden methods and event responders
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            // The summary is refreshed before the list is rebuilt.
            UpdateSummary();
            // Any setting change, such as the filter mode, the filter checkbox or the sort mode,
            // rebuilds the list.
            UpdateComparisonData();

        }

        /// <summary>
        /// A session change refreshes only the summary, not the list.
        /// </summary>
        protected internal override void SessionChanged()
        {
            UpdateSummary();
        }

        /// <summary>
        /// An analysis refresh updates the summary, the list and then the footer, so the footer
        /// change is raised after the new items are assigned.
        /// </summary>
        protected internal override void OnAnalysisRefreshed()
        {
            UpdateSummary();
            UpdateComparisonData();
            FooterTextChanged();
        }

        /// <summary>
        /// A data refresh rebuilds the list and footer without touching the summary.
        /// </summary>
        protected internal override void OnDataRefreshed()
        {
            UpdateComparisonData();
            FooterTextChanged();
        }

        /// <summary>
        /// Preference changes rebuild the list so that settings such as ShowPseudoTypes take
        /// effect.
        /// </summary>
        protected internal override void PreferencesChanged()
        {
            UpdateComparisonData();
        }

        /// <summary>
        /// A type refresh updates only the summary.
        /// </summary>
        protected internal override void OnTypesRefreshed()
        {
            UpdateSummary();
        }

        #endregion

        #region Internal accessors

        /// <summary>
        /// The view's current single selection. It can be null, which ShowDetailsUpdate checks
        /// before enabling resource details.
        /// </summary>
        internal ComparedInstanceSetInfo SelectedInstanceSet
        {
            get
            {
                return view.SelectedItem;
            }
        }

        /// <summary>
        /// Keeps only the ComparedSingleTypeInfo entries of a multi-selection, in selection order.
        /// Resources and filters are dropped, and an empty selection gives an empty array.
        /// </summary>
        internal ComparedSingleTypeInfo[] GetSelectedTypes()
        {
            List<ComparedSingleTypeInfo> comparisons = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo comparedItem in ((InstanceSetSource)view).GetSelectedItems())
            {
                ComparedSingleTypeInfo comparedType = comparedItem as ComparedSingleTypeInfo;
                if (comparedType != null)
                {
                    comparisons.Add(comparedType);
                }
            }

            return comparisons.ToArray();
        }

        #endregion
    }
}
