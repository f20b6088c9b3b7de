/*
 * Drives the part of a memory-comparison panel that sits around two summary grids, one for types
 * and resources and one for filters, plus an issues grid. Overrides of the base class's session,
 * refresh, preference and state hooks rebuild the filter choices, the instance summary and the
 * title, and start the issue analysis. Commands bound to the grids open details, filter details or
 * potential-duplicate views, and their update handlers set each command's text and enabled state
 * from the focused row or group. Helper methods pull the managed types, unmanaged resources or
 * filter definitions out of mixed row arrays. The filter-matching overloads decide whether a
 * compared type or resource row passes a chosen instance filter.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

namespace App.MemoryComparison
{
    internal sealed partial class ComparisonPanel
        : SelectionBase, IInstanceFilterHost, IPresenterSource, IDisposable
    {
        #region Private fields

        private static readonly string[] filterListItems = new string[] {
                                        "All",
                                        "With additional instances (delta > 0)",
                                        "With new or removed instances",
                                        "With allocated instances",
                                        "With live instances",
                                        "With live and/or allocated instances",
                                        "With disposed and/or undisposed instances",
                                        "With potential memory leak instances",
                                        "With unreachable instances"};

        #endregion Private fields

        #region Events

        /// <summary>
        /// Raised by the summary grid when its contents must be rebuilt; the summary is recomputed
        /// from the panel's current state rather than patched in place.
        /// </summary>
        private void instanceSummaryEditorGrid_RefreshRequired(object sender, EventArgs e)
        {
            UpdateInstanceSummary();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Keeps no state of its own: reading or writing it goes straight to the summary grid's
        /// CompressGcHistorySummaries setting.
        /// </summary>
        public bool Active {
            get {
                return instanceSummaryEditorGrid.CompressGcHistorySummaries;
            }
            set {
                instanceSummaryEditorGrid.CompressGcHistorySummaries = value;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Updates the filter list.
        /// </summary>
        private void UpdateFilterList () {
            // The resource or type list is the starting point, but the later branches can replace
            // it, so the final choice depends on all three flags plus the comparison result.
            InstanceFilterKind[] filters = useResourceFilters ? resourceFilters : typeFilters;
            // Resource mode counts as basic-only too, so with useResourceFilters set the list
            // always ends up as basicFilters.
            bool basicFiltersOnly = useBasicFilters || useResourceFilters;

            // The basic list takes priority over the leak lists; the leak variants are considered
            // only when basic mode is off and a comparison result exists and reports memory leaks.
            if (basicFiltersOnly) {
                filters = basicFilters;
            } else if (base.ComparisonResult != null && base.ComparisonResult.HasMemoryLeaks) {
                filters = useResourceFilters ? resourceLeakFilters : typeLeakFilters;
            }

            // The second argument tells the grid whether only the basic list is being offered.
            instanceSummaryEditorGrid.SetFilterItems(filters, basicFiltersOnly);
        }

        /// <summary>
        /// Returns true when the type row passes the filter; any case that doesn't return early,
        /// and any filter kind not listed, falls through to false.
        /// </summary>
        private bool MatchesFilter (ComparedSingleTypeInfo typeInfo, InstanceFilterKind filter) {
            switch (filter) {
                case InstanceFilterKind.All:
                    return true;
                case InstanceFilterKind.LiveInstances:
                    if (typeInfo.LiveInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.LiveOrAllocatedInstances:
                    if (typeInfo.LiveInstancesCount > 0 || typeInfo.AllocatedInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.AdditionalInstances:
                    // Only a growth passes: a delta of +2 matches, while -2 or 0 does not.
                    return typeInfo.DeltaLiveInstancesCount > 0;
                case InstanceFilterKind.NewOrRemovedInstances:
                    // In full type mode the separate new and removed counts are used; in basic
                    // type mode any non-zero delta stands in, so a delta of -3 also counts as new
                    // or removed.
                    if (!useBasicFilters || useResourceFilters) {
                        if (typeInfo.NewLiveInstancesCount > 0 || typeInfo.RemovedLiveInstancesCount > 0) {
                            return true;
                        }
                    } else if (typeInfo.DeltaLiveInstancesCount != 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.AllocatedInstances:
                    if (typeInfo.AllocatedInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.DisposedOrUndisposedInstances:
                    if (typeInfo.DisposedInstancesCount > 0 || typeInfo.UndisposedInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.PotentialMemoryLeakInstances:
                    if (typeInfo.MemoryLeakInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.UnreachableInstances:
                    if (typeInfo.UnreachableInstancesCount > 0) {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Resource counterpart of the type overload, with the same fall-through to false for cases
        /// that don't return early or aren't listed.
        /// </summary>
        private bool MatchesFilter (ComparedResourceInfo resourceInfo, InstanceFilterKind filter) {
            switch (filter) {
                case InstanceFilterKind.All:
                    return true;
                case InstanceFilterKind.LiveInstances:
                    if (resourceInfo.LiveInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.LiveOrAllocatedInstances:
                    if (resourceInfo.LiveInstancesCount > 0 || resourceInfo.AllocatedInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.AdditionalInstances:
                    return resourceInfo.DeltaLiveInstancesCount > 0;
                case InstanceFilterKind.NewOrRemovedInstances:
                    // Unlike the type overload, resources always use the new and removed counts
                    // and never fall back to the delta.
                    if (resourceInfo.NewLiveInstancesCount > 0 || resourceInfo.RemovedLiveInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.AllocatedInstances:
                    if (resourceInfo.AllocatedInstancesCount > 0) {
                        return true;
                    }
                    break;
                case InstanceFilterKind.DisposedOrUndisposedInstances:
                    // Resource rows never match the disposed/undisposed or memory-leak filters,
                    // whatever their counts.
                    return false;
                case InstanceFilterKind.PotentialMemoryLeakInstances:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// The summary grid's ShowDetails command and the filter grid's ShowDetails command share a
        /// command but get separate handlers, so each grid resolves details from its own focused
        /// row.
        /// </summary>
        private void BindCommands () {
            instanceSummaryEditorGrid.CommandBindings.Add(new UICommandBinding(
                DetailsCommands.ShowDetails,
                new ProcessUICommandEventHandler(instanceSummaryEditorGrid_ProcessShowDetails),
                new UpdateUICommandEventHandler(instanceSummaryEditorGrid_UpdateShowDetails)));
            instanceSummaryEditorGrid.CommandBindings.Add(new UICommandBinding(
                DetailsCommands.ShowPotentialDuplicates,
                new ProcessUICommandEventHandler(ShowPotentialDuplicates_Process),
                new UpdateUICommandEventHandler(ShowPotentialDuplicates_Update)));

            filterSummaryEditorGrid.CommandBindings.Add(new UICommandBinding(
                DetailsCommands.ShowDetails,
                new ProcessUICommandEventHandler(filterSummaryEditorGrid_ProcessShowFilterDetails),
                new UpdateUICommandEventHandler(filterSummaryEditorGrid_UpdateShowFilterDetails)));
        }

        /// <summary>
        /// Gathers every selected single-type row whose type has potential duplicates in the
        /// comparison; resource, filter and other rows are skipped.
        /// </summary>
        private void ShowPotentialDuplicates_Process (object sender, ProcessUICommandEventArgs e) {
            ComparedInstanceSetInfo[] instanceSetInfos = instanceSummaryEditorGrid.GetSelectedItems();
            List<ManagedType> includedTypes = new List<ManagedType>();

            for (int i = 0; i < instanceSetInfos.Length; i++) {
                ComparedSingleTypeInfo typeInfo = instanceSetInfos[i] as ComparedSingleTypeInfo;

                if (typeInfo != null && Comparison.HasPotentialDuplicates(typeInfo.TypeInfo)) {
                    includedTypes.Add(typeInfo.TypeInfo);
                }
            }
            // The duplicates view is opened only when at least one selected type qualifies;
            // otherwise the command does nothing but is still marked handled.
            if (includedTypes.Count > 0) {
                DocumentManager.ShowPotentialDuplicates(includedTypes);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Turns the command on as soon as any selected single type has potential duplicates; it
        /// never sets Enabled to false, so with no qualifying row the updater keeps whatever value
        /// it already had.
        /// </summary>
        private void ShowPotentialDuplicates_Update (object sender, UpdateUICommandEventArgs e) {
            ComparedInstanceSetInfo[] instanceSetInfos = instanceSummaryEditorGrid.GetSelectedItems();

            foreach (ComparedInstanceSetInfo instanceSetInfo in instanceSetInfos) {
                ComparedSingleTypeInfo typeInfo = instanceSetInfo as ComparedSingleTypeInfo;

                if (typeInfo != null && Comparison.HasPotentialDuplicates(typeInfo.TypeInfo)) {
                    e.CommandUpdater.Enabled = true;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the details view for the focused row and, as a separate step, a filter-details
        /// view for the focused group node, so both can open for one command.
        /// </summary>
        private void instanceSummaryEditorGrid_ProcessShowDetails (object sender, ProcessUICommandEventArgs e) {
            ComparedInstanceSetInfo[] setInfos = instanceSummaryEditorGrid.GetSelectedItems();
            ComparedInstanceSetInfo focusedInstanceSetInfo = instanceSummaryEditorGrid.FocusedInstanceSetInfo;
            if (focusedInstanceSetInfo != null) {
                if (focusedInstanceSetInfo is ComparedSingleTypeInfo) {
                    ManagedType selectedType = ((ComparedSingleTypeInfo)focusedInstanceSetInfo).TypeInfo;

                    ManagedType[] selectedTypes = GetTypeInfos(setInfos, true);
                    // The primary set is the multi-row selection when more than one type is
                    // selected; with one or none selected it falls back to every unfiltered type
                    // row. Example: three selected types give those three, one selected type gives
                    // all unfiltered types.
                    ManagedType[] primaryTypes = (selectedTypes.Length > 1) ? selectedTypes : GetTypeInfos(instanceSummaryEditorGrid.GetUnfilteredItems(), true);

                    DocumentManager.ShowTypeDetails(selectedType, primaryTypes, true, true);
                } else if (focusedInstanceSetInfo is ComparedResourceInfo) {
                    // A focused resource opens the resource details view; other kinds open nothing.
                    UnmanagedResource resource = ((ComparedResourceInfo)focusedInstanceSetInfo).Resource;

                    UnmanagedResource[] selectedResources = GetResourceTypeInfos(setInfos, true);
                    // Same rule as for types: more than one selected resource gives the selection,
                    // otherwise all unfiltered resources form the set passed to the details view.
                    UnmanagedResource[] primaryResources = (selectedResources.Length > 1) ? selectedResources : GetResourceTypeInfos(instanceSummaryEditorGrid.GetUnfilteredItems(), true);

                    DocumentManager.ShowResourceTypeDetails(resource, new UnmanagedResourceSet(primaryResources), true, true);
                }
            }

            // Group handling runs whether or not a row was focused; only groups whose row is a
            // single type with a non-null type are used.
            SummaryGroupNode groupNode = instanceSummaryEditorGrid.FocusedGroupNode;
            if (groupNode != null) {
                ComparedSingleTypeInfo groupTypeInfo = groupNode.InstanceSetInfo as ComparedSingleTypeInfo;
                if (groupTypeInfo != null && groupTypeInfo.TypeInfo != null) {
                    ManagedType groupType = groupTypeInfo.TypeInfo;
                    TypeInstancesFilterDefinition filterDefinition = null;
                    // Only the assembly/module and namespace groupings map to a filter definition;
                    // any other grouping name leaves it null and opens nothing.
                    switch (groupNode.GroupingName) {
                        case "AssemblyOrModule":
                            filterDefinition = new AssemblyInstancesFilterDefinition(groupType.Assembly);
                            break;
                        case "Namespace":
                            filterDefinition = new AssemblyAndNamespaceInstancesFilterDefinition(groupType.Assembly, groupType.Namespace);
                            break;
                    }

                    if (filterDefinition != null) {
                        DocumentManager.ShowInstancesFilterDetails(filterDefinition, true, true);
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Works out the command text and whether it is enabled from the focused row and the
        /// focused group node.
        /// </summary>
        private void instanceSummaryEditorGrid_UpdateShowDetails (object sender, UpdateUICommandEventArgs e) {
            e.Handled = true;

            bool focusedIsType = false;
            bool focusedIsResource = false;

            ComparedInstanceSetInfo focusedInstanceSetInfo = instanceSummaryEditorGrid.FocusedInstanceSetInfo;
            // This check uses ComparedTypeInfo, while the process handler acts on
            // ComparedSingleTypeInfo rows.
            if (focusedInstanceSetInfo is ComparedTypeInfo) {
                focusedIsType = true;
            } else if (focusedInstanceSetInfo is ComparedResourceInfo) {
                focusedIsResource = true;
            }

            SummaryGroupNode groupNode = instanceSummaryEditorGrid.FocusedGroupNode;
            // A focused type group takes priority over any focused row and always enables a
            // generic "Show details".
            if (groupNode != null && groupNode.InstanceSetInfo is ComparedTypeInfo) {
                e.CommandUpdater.Text = "Show details";
                e.CommandUpdater.Enabled = true;
            } else if (hasResourceSummary) {

                // With a resource summary present, exactly one of type or resource must be
                // focused; when neither is focused the combined label is shown and the command is
                // disabled.
                if (focusedIsType != focusedIsResource) {
                    if (focusedIsType) {
                        e.CommandUpdater.Text = "Show Type Details";
                        e.CommandUpdater.Enabled = true;
                    } else {
                        e.CommandUpdater.Text = "Show Resource Details";
                        e.CommandUpdater.Enabled = (focusedInstanceSetInfo != null);
                    }
                } else {
                    e.CommandUpdater.Text = "Show Type/Resource Details";
                    e.CommandUpdater.Enabled = false;
                }

            } else {
                // Without a resource summary only a focused type row enables the command.
                e.CommandUpdater.Text = "Show Type Details";
                e.CommandUpdater.Enabled = focusedIsType;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Opens filter details for the focused filter row; a focused row of another kind does
        /// nothing.
        /// </summary>
        private void filterSummaryEditorGrid_ProcessShowFilterDetails (object sender, ProcessUICommandEventArgs e) {
            ComparedInstanceSetInfo[] setInfos = filterSummaryEditorGrid.GetSelectedItems();

            ComparedFilterInfo focusedFilterInfo = filterSummaryEditorGrid.FocusedInstanceSetInfo as ComparedFilterInfo;
            if (focusedFilterInfo != null) {
                TypeInstancesFilterDefinition primaryFilter = focusedFilterInfo.Filter.Definition;
                TypeInstancesFilterDefinition[] selectedFilters = GetFilterInstanceInfos(setInfos, false);
                // More than one selected filter becomes the primary set; otherwise every
                // unfiltered filter row is used, skipping rows of other kinds.
                TypeInstancesFilterDefinition[] primaryFilters = selectedFilters.Length > 1 ? selectedFilters : GetFilterInstanceInfos(filterSummaryEditorGrid.GetUnfilteredItems(), true);
                DocumentManager.ShowFilterDetails(primaryFilter, primaryFilters, true, true);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Enabled whenever the filter grid has at least one focused item, whether or not that item
        /// is a filter row.
        /// </summary>
        private void filterSummaryEditorGrid_UpdateShowFilterDetails (object sender, UpdateUICommandEventArgs e) {
            e.CommandUpdater.Text = "Show Filter Details";
            e.CommandUpdater.Enabled = filterSummaryEditorGrid.FocusedItemCount > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Two passes: the first counts single-type rows so the result array is sized exactly, the
        /// second fills it in the input's order. With skipOtherInfos false, the first row of
        /// another kind makes it return null instead. Example: [type, resource, type] with skipping
        /// gives a two-element array; an empty input gives an empty array.
        /// </summary>
        private static ManagedType[] GetTypeInfos (object[] infos, bool skipOtherInfos) {
            int typeCount = 0;

            foreach (object info in infos) {
                if (info is ComparedSingleTypeInfo) {
                    typeCount++;
                } else if (!skipOtherInfos) {
                    return null;
                }
            }

            int typeIndex = 0;
            ManagedType[] types = new ManagedType[typeCount];

            foreach (object info in infos) {
                ComparedSingleTypeInfo typeInfo = info as ComparedSingleTypeInfo;

                if (typeInfo != null) {
                    types[typeIndex++] = typeInfo.TypeInfo;
                }
            }

            return types;
        }

        /// <summary>
        /// Same two-pass count-then-fill scheme as GetTypeInfos, collecting each filter row's
        /// definition; without skipping, any non-filter row makes it return null.
        /// </summary>
        private static TypeInstancesFilterDefinition[] GetFilterInstanceInfos (object[] infos, bool skipOtherInfos) {
            int typeCount = 0;

            foreach (object info in infos) {
                if (info is ComparedFilterInfo) {
                    typeCount++;
                } else if (!skipOtherInfos) {
                    return null;
                }
            }

            int typeIndex = 0;
            TypeInstancesFilterDefinition[] types = new TypeInstancesFilterDefinition[typeCount];

            foreach (object info in infos) {
                ComparedFilterInfo typeInfo = info as ComparedFilterInfo;

                if (typeInfo != null) {
                    types[typeIndex++] = typeInfo.Filter.Definition;
                }
            }

            return types;
        }

        /// <summary>
        /// Same two-pass scheme for resource rows; with skipping, type and filter rows are ignored,
        /// and without it the first non-resource row yields null.
        /// </summary>
        private static UnmanagedResource[] GetResourceTypeInfos (object[] infos, bool skipOtherInfos) {
            int resourceCount = 0;

            foreach (object info in infos) {
                if (info is ComparedResourceInfo) {
                    resourceCount++;
                } else if (!skipOtherInfos) {
                    return null;
                }
            }

            int resourceIndex = 0;
            UnmanagedResource[] resources = new UnmanagedResource[resourceCount];

            foreach (object info in infos) {
                ComparedResourceInfo resourceInfo = info as ComparedResourceInfo;

                if (resourceInfo != null) {
                    resources[resourceIndex++] = resourceInfo.Resource;
                }
            }

            return resources;
        }

        /// <summary>
        /// Is called when any session changed.
        /// </summary>
        protected internal override void SessionChanged () {
            // A session change only rebuilds the filter choices; the summary and title are left
            // alone.
            UpdateFilters();
        }

        /// <summary>
        /// Filters are rebuilt before the summary so that the summary is rebuilt after the filter
        /// choices are updated.
        /// </summary>
        protected internal override void RefreshAll () {
            UpdateFilters();
            UpdateInstanceSummary();
            UpdateTitle();
        }

        /// <summary>
        /// Starts the issue analysis of the active analysis.
        /// </summary>
        protected internal override void RunAnalysis () {
            // Any operation still running is cancelled and dropped first, so at most one analysis
            // is tracked at a time.
            if (analysisOp != null) {
                analysisOp.Cancel();
                analysisOp = null;
            }
            var analysis = DocumentManager.ActiveAnalysis;
            SummaryIssues summary = null;
            TypeIssues issues = null;
            if (analysis != null) {
                // The first delegate fills the two captured locals; the second receives the
                // operation and reads them back.
                analysisOp = Comparison.ExecuteAsync(null,
                    (_) => {
                        summary = analysis.GetSummaryIssues(summaryIssueOptions);
                        issues = analysis.GetTypeIssues();
                    },
                    (op) => {
                        // Results from a stale operation are ignored: only the operation still
                        // stored in analysisOp may publish, and it clears the field so a later run
                        // starts clean.
                        if (op == analysisOp) {
                            analysisOp = null;
                            // Without a result nothing is displayed, so the previous issue views
                            // stay as they were.
                            if (op.HasResult) {
                                this.xtraTabControlMainPage.DisplayAnalysisResult(summary);
                                this.issuesEditorGrid.AssignAnalysisResult(issues);
                                this.issuesEditorGrid.RefreshData();
                            }
                        }
                    }
                );
            } else {
                // With no active analysis both result views are cleared and the issues grid is
                // refreshed immediately.
                this.xtraTabControlMainPage.DisplayAnalysisResult(null);
                this.issuesEditorGrid.AssignAnalysisResult(null);
                this.issuesEditorGrid.RefreshData();
            }
            // Set at once, before any background work finishes, so the summary grid sees the new
            // analysis (or null) straight away.
            instanceSummaryEditorGrid.Analysis = analysis;
        }

        /// <summary>
        /// Rebuilds the summary and title but not the filter list.
        /// </summary>
        protected internal override void RefreshViews () {
            UpdateInstanceSummary();
            UpdateTitle();
        }

        /// <summary>
        /// Preference changes only affect how the summary is built, so nothing else is refreshed.
        /// </summary>
        protected internal override void PreferencesChanged () {
            UpdateInstanceSummary();
        }

        /// <summary>
        /// A state refresh only rebuilds the filter choices.
        /// </summary>
        protected internal override void RefreshState () {
            UpdateFilters();
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Gets the compared instance set info currently focused in the summary grid.
        /// </summary>
        /// <value>
        /// A <see cref="ComparedInstanceSetInfo"/> or <see langword="null"/> if no instance
        /// set is currently focused.
        /// </value>
        internal ComparedInstanceSetInfo SelectedItem {
            get {
                return instanceSummaryEditorGrid.FocusedInstanceSetInfo;
            }
        }

        /// <summary>
        /// Gets the compared single type infos that are currently selected
        /// in the summary editor grid.
        /// </summary>
        /// <returns>An array of the type comparisons of the currently selected types.</returns>
        internal ComparedSingleTypeInfo[] GetSingleTypeItems () {
            // Keeps only the single-type rows from the selection, in selection order; resource and
            // filter rows are dropped, and an empty array is returned when none qualify.
            List<ComparedSingleTypeInfo> selectedTypes = new List<ComparedSingleTypeInfo>();
            foreach (ComparedInstanceSetInfo info in instanceSummaryEditorGrid.GetSelectedItems()) {
                ComparedSingleTypeInfo typeInfo = info as ComparedSingleTypeInfo;
                if (typeInfo != null) {
                    selectedTypes.Add(typeInfo);
                }
            }
            return selectedTypes.ToArray();
        }

        #endregion Internal Members
    }
}
