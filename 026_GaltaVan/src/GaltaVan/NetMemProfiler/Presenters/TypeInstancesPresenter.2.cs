/*
 * Presents the instances of one type or of a filter, either as a flat list in the instance tree
 * or, when grouping by type applies to a filter, as per-type groups in the instance scatter.
 * UpdateStatistics resets every cached value for a new id set, makes one view active, then
 * requests groups or entries and starts a background fetch of analysis issues. Reachable sizes and
 * held sizes come from async operations that start only while the active view shows those columns.
 * Their progress handlers refresh visible entries at most once per 100 ms, and every read of the
 * shared size dictionary is done under a lock on it. Command bindings turn the current selection
 * into navigation to instance, type or held-instance pages of the main presenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Client;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Presenter of instances of a type or filter.
    /// </summary>
    /// <remarks>
    /// Instances are presented either in a list or in groups.
    /// The instances are optionally grouped by type.
    /// </remarks>
    internal sealed partial class TypeInstancesPresenter : MemoryCommandPresenter, ITypeInstanceSelector, IInstancesShower, IDisposable
    {
        #region Local fields
        /// <summary>
        /// Count quoted as the cut-off in the truncation message of UpdateInfoString; with 5000
        /// instances the text reads "top 2,000 of 5,000".
        /// </summary>
        private const int MaxShownInstances = 2000;

        /// <summary>
        /// Type or filter being presented; null means nothing is loaded, and UpdateInfoString,
        /// RetrieveAnalysisIssues and TryCalculateHeldBytes then do no work.
        /// </summary>
        ComparedTypeInfo m_comparedTypeInfo;
        /// <summary>
        /// Full id set passed to UpdateStatistics; size and held calculations run over it, and in
        /// flat mode it forms the single retrieval group.
        /// </summary>
        ReadOnlyCollection<TypeInstanceId> m_allInstanceIds;
        /// <summary>
        /// Ids of the last flat retrieval result. The size completion handler compares it by
        /// reference with m_allInstanceIds to decide whether a second run over all ids is needed.
        /// </summary>
        IList<TypeInstanceId> m_shownInstanceIds;
        /// <summary>
        /// Groups from the last group update; null until it completes, and reset to null by
        /// UpdateStatistics.
        /// </summary>
        GroupedInstancesItem[] m_groups;
        /// <summary>
        /// How far the flat list was retrieved; any value but All adds the truncation text, and the
        /// partial values also add a placeholder entry.
        /// </summary>
        RetrievedInstances m_retrievedInstances;
        /// <summary>
        /// Total instance count from the last flat retrieval, shown as the second number of the
        /// truncation message.
        /// </summary>
        int m_maxInstancesCount;
        /// <summary>
        /// Size error text appended to the info string; null means no size error is known.
        /// </summary>
        string m_sizesError;
        /// <summary>
        /// Set when a size run finishes, so TryCalculateSizes won't start another until
        /// UpdateStatistics clears it.
        /// </summary>
        bool m_sizesComplete;
        /// <summary>
        /// Set when a held run ends with a result, so TryCalculateHeldBytes won't restart; cleared
        /// by UpdateStatistics.
        /// </summary>
        bool m_heldComplete;
        /// <summary>
        /// Filled in place by CalculateSizeWithChildrenAsync while it runs, so each read here and
        /// the cancel take a lock on it. UpdateStatistics replaces it with a new dictionary for
        /// each id set.
        /// </summary>
        Dictionary<TypeInstanceId, ExtendedSize> m_sizesDictionary;
        /// <summary>
        /// Running size calculation, or null. Handlers compare their sender with this field so
        /// events from a cancelled or replaced run are dropped.
        /// </summary>
        AsyncOp<IDictionary<TypeInstanceId, ExtendedSize>> m_calcSizesAsync;
        /// <summary>
        /// Running group retrieval; UpdateItemsGroupsCompleted accepts only the op still stored
        /// here.
        /// </summary>
        AsyncOp<GroupedInstancesItem[]> m_updateItemsGroupsAsync;
        /// <summary>
        /// Background recomputation of per-group held and reachable maxima; a new request cancels
        /// the previous one.
        /// </summary>
        AsyncOp<List<GroupsUpdateItem>> m_updateItemsGroupsHeldAsync;
        AsyncOp m_retrieveEntriesAsync;
        /// <summary>
        /// Running held-bytes calculation, or null; compared with the sender in its handlers like
        /// the size op.
        /// </summary>
        AsyncOp m_calcHeldBytesAsync;
        /// <summary>
        /// Highest analysis level per instance; null means not fetched yet, and
        /// RetrieveAnalysisIssues fetches only what is null.
        /// </summary>
        IDictionary<TypeInstanceId, AnalysisInfoLevel> m_instanceIssueLevels;
        /// <summary>
        /// Analysis issues per type, used for the grouped items; null until fetched.
        /// </summary>
        IDictionary<ManagedType, FoundAnalysisIssue[]> m_typeIssuesResult;
        AsyncOp m_issuesAsync;
        /// <summary>
        /// Marks that held values changed since the groups were last summarized; UpdateItemGroups
        /// recomputes held maxima only while it is set, and its callback clears it.
        /// </summary>
        bool m_updatedInstancesGroupsHeld;
        /// <summary>
        /// Same as the held flag but for reachable sizes; set by TryRefreshCalculations.
        /// </summary>
        bool m_updatedInstancesGroups;
        /// <summary>
        /// Time of the last reachable refresh, used to throttle progress updates to
        /// UpdateDataInterval.
        /// </summary>
        TickCount m_lastUpdateSizesTime;
        TickCount m_lastUpdateHeldTime;
        /// <summary>
        /// Whether the running size calculation covers all ids; it selects the label text and, on
        /// completion, which branch follows.
        /// </summary>
        bool m_partial;
        /// <summary>
        /// Grouping mode recorded by the last UpdateStatistics; UpdateGroupedBy rebuilds everything
        /// when the live mode differs from it.
        /// </summary>
        bool m_grouped;
        /// <summary>
        /// Kind of instances shown; grouping applies only when this is Filter.
        /// </summary>
        TypeInstancesType m_instancesType;

        /// <summary>
        /// Set only when the compared info has exactly one type; it enables the disposed and
        /// root-kind columns of the table flags.
        /// </summary>
        ManagedType m_singleType;

        private static readonly ILogger Logger
            = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter");
        /// <summary>
        /// Minimum gap between two progress refreshes; a progress event 40 ms after the last
        /// refresh is ignored, one at 120 ms refreshes.
        /// </summary>
        private static readonly TimeSpan UpdateDataInterval = TimeSpan.FromMilliseconds(100);
        #endregion


        #region Events
        /// <summary>
        /// Raised when the selection of either view changes, through DataControl_SelectionChanged.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised after retrieved entries have been put into a view, grouped or flat.
        /// </summary>
        public event EventHandler InstancesTypeChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Binds the held-instances, type-details and instance-details commands. The
        /// instance-details handlers are inline because, with no instance selected in the grouped
        /// view, they fall back to a single selected group and open the instances of that group's
        /// type within the current filter.
        /// </summary>
        private void InitializeCommands(IInstancesView view)
        {
            view.CommandBindings.Add(
                    new UICommandBinding(
                        NpmGlobalUICommands.ShowHeldInstances,
                        new ProcessUICommandEventHandler(HeldInstancesCommand_Process),
                        new UpdateUICommandEventHandler(HeldInstancesCommand_Update)));

            view.CommandBindings.Add(
                new UICommandBinding(
                    NpmGlobalUICommands.ShowTypeDetails,
                    new ProcessUICommandEventHandler(TypeDetailsCommand_Process),
                    new UpdateUICommandEventHandler(TypeDetailsCommand_Update)));

            view.CommandBindings.Add(
                new UICommandBinding(
                    NpmGlobalUICommands.ShowInstanceDetails,
                    new ProcessUICommandEventHandler(delegate(object sender, ProcessUICommandEventArgs e)
                    {
                        // Selected instances take priority; the group fallback is used only when
                        // none is selected.
                        InstanceEntry[] selectedInstances = view.GetSelectedInstances();
                        if (selectedInstances.Length > 0)
                        {
                            ShowInstanceDetails(view, selectedInstances);
                        }
                        else
                        {
                            var groupedView = view as IGroupedInstancesView;
                            if (groupedView != null)
                            {
                                GroupedInstancesItem[] groupedItems = groupedView.GetSelectedItems();
                                // Exactly one group is required; with zero or several groups
                                // selected the command does nothing.
                                if (groupedItems.Length == 1)
                                {
                                    GroupedInstancesItem item = groupedItems[0];
                                    // Builds a filter for the group's type and combines it with
                                    // the presented filter's definition, so the new page is
                                    // limited by both.
                                    var typeInstancesFilterDef = new SingleTypeInstancesFilterDefinition(
                                        new PersistableType(Comparison, item.Type));

                                    TypeInstancesFilterDefinition typeHeldFilterDef
                                        = TypeInstancesFilterDefinition.Combine(typeInstancesFilterDef,
                                        m_comparedTypeInfo.Filter.Definition);

                                    MainPresenter.ShowInstances(
                                        typeHeldFilterDef, true, true);
                                }
                            }
                        }
                        // Marked handled in every case, including when no page is opened.
                        e.Handled = true;
                    }),
                    new UpdateUICommandEventHandler(delegate(object sender, UpdateUICommandEventArgs e)
                    {
                        // Mirrors the process handler: enabled for any selected instances, or for
                        // exactly one selected group. Otherwise Enabled is left unset here.
                        InstanceEntry[] selectedInstances = view.GetSelectedInstances();
                        if (selectedInstances.Length > 0)
                        {
                            e.CommandUpdater.Enabled = true;
                        }
                        else
                        {
                            var groupedView = view as IGroupedInstancesView;
                            if (groupedView != null)
                            {
                                GroupedInstancesItem[] groupedItems = groupedView.GetSelectedItems();
                                if (groupedItems.Length == 1)
                                {
                                    // The caption changes only in the group case; with instances
                                    // selected the command keeps its own text.
                                    e.CommandUpdater.Text = "Show details";
                                    e.CommandUpdater.Enabled = true;
                                }
                            }
                        }
                        e.Handled = true;
                    })));
        }

        /// <summary>
        /// Opens the details page. Entries whose id is Empty are skipped, and nothing opens if none
        /// is left. With one valid selection the details page gets every valid id of the view for
        /// browsing, starting at the selected one; with several, it gets just the selection and
        /// starts at the focused entry.
        /// </summary>
        private void ShowInstanceDetails(IInstancesView view, InstanceEntry[] entries)
        {
            var selectedIds = new List<TypeInstanceId>();
            foreach (InstanceEntry entry in entries)
            {
                if (entry.InstanceId != TypeInstanceId.Empty)
                    selectedIds.Add(entry.InstanceId);
            }

            if (selectedIds.Count > 0)
            {
                TypeInstanceId shownInstanceId;
                TypeInstanceId[] instanceIds;
                // Selecting one row of a 50-row list opens that id with all 50 ids available;
                // selecting 3 rows passes only those 3.
                if (selectedIds.Count == 1)
                {
                    var allIds = new List<TypeInstanceId>();
                    InstanceEntry[] allEntries = view.GetAllInstances();
                    foreach (InstanceEntry entry in allEntries)
                    {
                        if (entry.InstanceId != TypeInstanceId.Empty)
                            allIds.Add(entry.InstanceId);
                    }
                    shownInstanceId = selectedIds[0];
                    instanceIds = allIds.ToArray();
                }
                else
                {
                    instanceIds = selectedIds.ToArray();
                    InstanceEntry focusedEntry = view.SelectedInstance;
                    // The focused entry is used only when it has an id; otherwise the first
                    // selected id is shown first.
                    if (focusedEntry != null && focusedEntry.InstanceId != TypeInstanceId.Empty)
                        shownInstanceId = focusedEntry.InstanceId;
                    else
                        shownInstanceId = instanceIds[0];
                }
                MainPresenter.ShowInstanceDetails(shownInstanceId, new InstanceIdsSelection(instanceIds), true, true);
            }
        }

        private void ColumnPresenter_GroupingChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateGroupedBy();
        }

        private void ScatterPresenter_LayoutCompleted(object sender, EventArgs e)
        {
            RequestEntries(false);
        }

        private static TypeInstanceId GetInstanceIdFromEntry(InstanceEntry entry)
        {
            return entry.InstanceId;
        }

        /// <summary>
        /// Acts only for exactly one selected instance and opens a held-instances filter rooted at
        /// that instance.
        /// </summary>
        private void HeldInstancesCommand_Process(object sender, ProcessUICommandEventArgs e)
        {
            InstanceEntry[] selectedInstances = GetSelectedInstanceEntries();
            if (selectedInstances.Length == 1)
            {
                var heldFilterDef = new HeldInstancesFilterDefinition(Comparison, selectedInstances[0].InstanceId);
                MainPresenter.ShowInstances(heldFilterDef, true, true);
            }
            e.Handled = true;
        }

        private void HeldInstancesCommand_Update(object sender, UpdateUICommandEventArgs e)
        {
            UpdateSingleInstanceCommandUpdater(e);
        }

        /// <summary>
        /// Resolves the single selected id through the comparison; when no instance is found,
        /// nothing is opened.
        /// </summary>
        private void TypeDetailsCommand_Process(object sender, ProcessUICommandEventArgs e)
        {
            InstanceEntry[] selectedInstances = GetSelectedInstanceEntries();
            if (selectedInstances.Length == 1)
            {
                TypeInstance instance = Comparison.GetTypeInstance(selectedInstances[0].InstanceId);
                if (instance != null)
                    MainPresenter.ShowType(instance.ManagedType, true, true);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shown only while a filter is presented, enabled for exactly one selected instance; for
        /// other compared infos the command is hidden.
        /// </summary>
        private void TypeDetailsCommand_Update(object sender, UpdateUICommandEventArgs e)
        {
            if (m_comparedTypeInfo is ComparedFilterInfo)
            {
                InstanceEntry[] selectedInstances = GetSelectedInstanceEntries();
                e.CommandUpdater.Enabled = selectedInstances.Length == 1;

                e.CommandUpdater.Text = "Show Type details";
            }
            else
            {
                e.CommandUpdater.Visible = false;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Shared update rule for commands that need exactly one selected instance.
        /// </summary>
        private void UpdateSingleInstanceCommandUpdater(UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = GetSelectedInstanceEntries().Length == 1;

            e.Handled = true;
        }

        /// <summary>
        /// Select the specified instances.
        /// </summary>
        /// <param name="predicate">The predicate for the instances.</param>
        public void SelectInstances(Predicate<TypeInstance> predicate)
        {
            // Wraps the instance predicate in an id predicate that resolves each id through the
            // comparison captured here; ids that don't resolve are never selected. The call goes
            // to whichever view is active.
            ProfilerComparison comparison = Comparison;
            Predicate<TypeInstanceId> instancePredicate = delegate(TypeInstanceId instanceId)
            {
                TypeInstance instance = comparison.GetTypeInstance(instanceId);
                return instance != null && predicate(instance);
            };
            if (IsGrouped)
                m_instanceScatter.SelectInstances(instancePredicate);
            else
                m_instanceTree.SelectInstances(instancePredicate);
        }

        /// <summary>
        /// Same dispatch for a predicate that works on ids directly, without resolving instances.
        /// </summary>
        public void SelectInstances(Predicate<TypeInstanceId> predicate)
        {
            if (IsGrouped)
                m_instanceScatter.SelectInstances(predicate);
            else
                m_instanceTree.SelectInstances(predicate);
        }

        public TypeInstanceId SelectedInstanceId
        {
            get
            {
                // Reads the instance tree's focused entry whether or not grouping is active.
                InstanceEntry instance = m_instanceTree.SelectedInstance;
                //Need to handle NULL for group selection.
                return instance != null ? instance.InstanceId : TypeInstanceId.Empty;
            }
        }

        /// <summary>
        /// Gets the currently selected instances.
        /// </summary>
        /// <returns>Returns an array of the current selected instances.</returns>
        internal InstanceEntry[] GetSelectedInstanceEntries()
        {
            // In grouped mode the selection comes from the scatter, otherwise from the tree.
            if (IsGrouped)
            {
                m_instanceScatter.GetSelectedItems();
                return m_instanceScatter.GetSelectedInstances();
            }
            else
            {
                return m_instanceTree.GetSelectedInstances();
            }
        }

        /// <summary>
        /// Gets the ids of the currently selected instances.
        /// </summary>
        /// <returns>Returns an array of the current selected instance ids.</returns>
        public TypeInstanceId[] GetSelectedInstanceIds()
        {
            // With groups selected, the result is every id of every selected group, in group
            // order; otherwise each selected entry is mapped to its id.
            if (IsGrouped && m_instanceScatter.IsGroupSelection)
            {
                var ids = new List<TypeInstanceId>();
                GroupedInstancesItem[] groupedItems = m_instanceScatter.GetSelectedItems();
                foreach (GroupedInstancesItem groupedItem in groupedItems)
                {
                    ids.AddRange(groupedItem.InstanceIds);
                }
                return ids.ToArray();
            }
            else
            {
                InstanceEntry[] instances = GetSelectedInstanceEntries();
                return Array.ConvertAll<InstanceEntry, TypeInstanceId>(instances, GetInstanceIdFromEntry);
            }
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void RefreshData()
        {
        }

        /// <summary>
        /// Gets whether this presenter supports automatic grouping.
        /// </summary>
        public override bool SupportsAutoGrouping
        {
            get
            {
                return base.SupportsAutoGrouping;
            }
        }

        /// <summary>
        /// Passed straight through to the instance tree; null is a valid value.
        /// </summary>
        public bool? AutoGrouping
        {
            get
            {
                return m_instanceTree.AutoGrouping;
            }
            set
            {
                m_instanceTree.AutoGrouping = value;
            }
        }

        /// <summary>
        /// Selects the instances whose allocation call stack matches the function list under the
        /// given options; instances without a call stack are never selected.
        /// </summary>
        public void ShowInstances(
            FunctionBase[] functions, bool matchOnlyPrefix, IncludeAllocations includeAllocations, FunctionVisibilityLevel assemblyVisibility, FunctionVisibilityLevel includeFunctions)
        {
            this.SelectInstances(
                delegate(TypeInstance instance)
                {
                    CallStack stack = instance.CallStack;
                    return stack != null
                           && CallStackMatcher.MatchStackFunctions(functions, matchOnlyPrefix, stack,
                                                              includeAllocations, assemblyVisibility,
                                                              includeFunctions);
                });
        }

        /// <summary>
        /// Shows the instances of the specified root path.
        /// </summary>
        /// <param name="referrersInfo">The referrers info.</param>
        public void ShowInstances(TypeRootPathInfo referrersInfo)
        {
            // Selects the instances contained in the root path; a null path info selects nothing.
            this.SelectInstances(new Predicate<TypeInstance>(new RootPathPredicate(referrersInfo).Match));
        }

        /// <summary>
        /// Selects the given ids and, when grouped, also colorizes the types those ids belong to;
        /// ids that don't resolve add no type.
        /// </summary>
        public void ShowInstances(ICollection<TypeInstanceId> instanceIds)
        {
            this.SelectInstances(new Predicate<TypeInstanceId>(new InstanceIdsPredicate(instanceIds).Match));

            if (IsGrouped)
            {
                ProfilerComparison comparison = Comparison;
                // Distinct types collected once so the colorize callback is a set lookup per type.
                var types = new LightSet<ManagedType>();
                foreach (TypeInstanceId instanceId in instanceIds)
                {
                    TypeInstance instance = comparison.GetTypeInstance(instanceId);
                    if (instance != null)
                    {
                        types.Add(instance.ManagedType);
                    }
                }
                m_instanceScatter.ColorizeTypes(
                    delegate(ManagedType type)
                    {
                        return types.Contains(type);
                    });
            }
        }

        /// <summary>
        /// Makes exactly one of the two views active. When the mode differs from the one recorded
        /// by UpdateStatistics, everything is rebuilt with the same inputs. UpdateStatistics
        /// records the mode before it calls this, so that nested call finds them equal and does not
        /// loop.
        /// </summary>
        private void UpdateGroupedBy()
        {
            bool grouped = this.IsGrouped;
            m_instanceScatter.IsActive = grouped;
            m_instanceTree.IsActive = !grouped;
            if (m_grouped != grouped)
            {
                UpdateStatistics(m_comparedTypeInfo, m_allInstanceIds, m_instancesType);
            }
        }

        /// <summary>
        /// Updates the presenter using the specified compared type and instances.
        /// </summary>
        /// <param name="comparedTypeInfo">This is the compared type that holds the instance information.</param>
        /// <param name="instanceIds">The ids of the instances to present.</param>
        /// <param name="instancesType">The kind of instances that are presented.</param>
        internal void UpdateStatistics(
            ComparedTypeInfo comparedTypeInfo, ReadOnlyCollection<TypeInstanceId> instanceIds,
            TypeInstancesType instancesType)
        {
            // Stops every running operation first, so no run for the previous id set writes into
            // the state reset below.
            StopOperations(true);
            m_comparedTypeInfo = comparedTypeInfo;

            // A compared info with one type, say a single class, sets m_singleType; two or more
            // types, or no info, leave it null.
            if (comparedTypeInfo != null &&
                comparedTypeInfo.Types.Count == 1)
            {
                m_singleType = comparedTypeInfo.Types[0];
            }
            else
            {
                m_singleType = null;
            }

            m_allInstanceIds = instanceIds;

            m_groups = null;
            m_shownInstanceIds = null;
            m_retrievedInstances = RetrievedInstances.None;
            m_instanceIssueLevels = null;
            m_typeIssuesResult = null;
            // A new dictionary instead of clearing the old one, so sizes of the previous id set
            // can't be read for the new one.
            m_sizesDictionary = new Dictionary<TypeInstanceId, ExtendedSize>();
            m_sizesError = null;
            m_sizesComplete = false;
            m_heldComplete = false;
            m_instancesType = instancesType;

            // Recorded before UpdateGroupedBy so that its mode comparison matches and it doesn't
            // call back into this method.
            m_grouped = this.IsGrouped;

            UpdateGroupedBy();

            // Clears both views with null data but with column flags computed for the new type, so
            // columns are right before any data arrives.
            var metaFlags = new InstancesSummaryFlags();
            CalculateMetaFlags(metaFlags);
            m_instanceScatter.UpdateItems(null, metaFlags);

            metaFlags = new InstancesSummaryFlags();
            CalculateTableMetaFlags(metaFlags);
            m_instanceTree.UpdateEntries(null, metaFlags);
            m_instanceTree.InstancesType = m_instancesType;

            // Grouped mode needs the groups before their entries; UpdateGroupsView requests
            // entries once the groups are there. Flat mode requests entries at once.
            if (m_grouped)
            {
                RetrieveGroups();
            }
            else
            {
                RequestEntries(false);
            }
            // Analysis issues are fetched on their own, in parallel with the entry or group
            // retrieval.
            RetrieveAnalysisIssues();
            UpdateInfoString();
        }

        /// <summary>
        /// Cancels an earlier fetch and copies the fields into locals, so the worker reads only the
        /// values captured here. Only the missing parts are fetched: a single type asks per type,
        /// anything else per filter. The callback stores results only if its op is still current,
        /// then updates the groups and re-requests entries when any instance level exists.
        /// </summary>
        private void RetrieveAnalysisIssues()
        {
            if (m_issuesAsync != null)
            {
                m_issuesAsync.Cancel();
                m_issuesAsync = null;
            }

            var analyzer = MainPresenter.Analyzer;
            IDictionary<ManagedType, FoundAnalysisIssue[]> typeIssues = m_typeIssuesResult;
            IDictionary<TypeInstanceId, AnalysisInfoLevel> instanceIssueLevels = m_instanceIssueLevels;
            var singleTypeInfo = m_comparedTypeInfo as ComparedSingleTypeInfo;
            ManagedType singleType = null;
            if (singleTypeInfo != null)
            {
                singleType = singleTypeInfo.TypeInfo;
            }
            ComparedTypeInfo comparedTypeInfo = m_comparedTypeInfo;

            // Without an analyzer, a compared info or an id set nothing is started.
            if (analyzer != null && comparedTypeInfo != null && m_allInstanceIds != null)
            {
                // When both caches are already filled, no operation starts.
                if (instanceIssueLevels == null || typeIssues == null)
                {
                    m_issuesAsync = Comparison.ExecuteAsync(
                        new OperationInfo("Retrieving analysis issues"),
                        new AsyncWorkerMethodInvoker(delegate(AsyncWorkerBase worker)
                        {
                            // Checked before the analyzer calls so a cancelled fetch ends early.
                            worker.CheckCancelled();
                            if (singleType != null)
                            {
                                // For a single type the type issues are a one-entry dictionary
                                // keyed by that type.
                                if (instanceIssueLevels == null)
                                    instanceIssueLevels = analyzer.GetTypeInstanceIssueLevels(singleType);
                                if (typeIssues == null)
                                {
                                    typeIssues = new Dictionary<ManagedType, FoundAnalysisIssue[]>();
                                    typeIssues.Add(singleType, analyzer.GetTypeIssues(singleType));
                                }
                            }
                            else
                            {
                                if (instanceIssueLevels == null)
                                    instanceIssueLevels = analyzer.GetFilterInstanceIssueLevels(comparedTypeInfo.Filter);
                                if (typeIssues == null)
                                    typeIssues = analyzer.GetFilterTypeIssues(comparedTypeInfo.Filter);
                            }
                        }),
                        new GaltaVan.Threading.AsyncCallback(delegate(AsyncOp op)
                        {
                            // Results of a replaced or cancelled fetch are dropped here.
                            if (m_issuesAsync == op)
                            {
                                m_issuesAsync = null;
                                if (op.HasResult)
                                {
                                    m_instanceIssueLevels = instanceIssueLevels;
                                    m_typeIssuesResult = typeIssues;
                                    UpdateItemGroupsAnalysisIssues();
                                    // Entries are re-requested only when at least one instance has
                                    // a level, inside one update batch.
                                    if (m_instanceIssueLevels.Count > 0)
                                    {
                                        using (UpdateHandle updateHandle = UpdateTarget.BeginUpdate())
                                        {
                                            RequestEntries(true);
                                        }
                                    }
                                }
                            }
                        }));
                    m_issuesProgress.Operation = m_issuesAsync;
                }
            }
        }

        /// <summary>
        /// With all true, the size and held calculations, group retrieval and issue fetch are
        /// stopped too; entry retrieval and the grouped-maxima update are stopped either way.
        /// </summary>
        private void StopOperations(bool all)
        {
            if (all)
            {
                StopSizeCalculation();
                StopHeldCalculation();
            }
            if (m_retrieveEntriesAsync != null)
            {
                m_retrieveEntriesAsync.Cancel();
                m_retrieveEntriesAsync = null;
            }
            if (m_updateItemsGroupsHeldAsync != null)
            {
                m_updateItemsGroupsHeldAsync.Cancel();
                m_updateItemsGroupsHeldAsync = null;
            }
            if (all)
            {
                if (m_updateItemsGroupsAsync != null)
                {
                    m_updateItemsGroupsAsync.Cancel();
                    m_updateItemsGroupsAsync = null;
                }
                if (m_issuesAsync != null)
                {
                    m_issuesAsync.Cancel();
                    m_issuesAsync = null;
                }
            }
        }

        /// <summary>
        /// Column flags for the summary view: age needs both age data and the show-age option, and
        /// the disposed column needs a disposable compared type with dispose time shown.
        /// </summary>
        private void CalculateMetaFlags(InstancesSummaryFlags metaFlags)
        {
            metaFlags.HasNewRemoved = base.HasNewRemoved;

            metaFlags.IsEmptyComparison = ActiveComparison.IsEmpty;

            metaFlags.HasAge = base.HasAge && base.ShowAge;
            if (m_comparedTypeInfo != null && m_comparedTypeInfo.IsDisposable && this.ShowDisposeTime)
                metaFlags.HasDisposed = true;
        }

        /// <summary>
        /// Column flags for the instance table; the disposed and root-kind columns depend only on a
        /// single presented type, and root kind only when that type is the GC-handle pseudo type.
        /// </summary>
        private void CalculateTableMetaFlags(InstancesSummaryFlags tableFlags)
        {
            tableFlags.HasNewRemoved = base.HasNewRemoved;

            tableFlags.HasAge = base.HasAge && base.ShowAge;
            if (m_singleType != null)
            {
                if (m_singleType.IsDisposable && this.ShowDisposeTime)
                    tableFlags.HasDisposed = true;
                if (m_singleType.IsGCHandlePseudoType)
                    tableFlags.HasRootKind = true;
            }
        }

        /// <summary>
        /// Grouped mode yields one retrieval group per available scatter item, with that item
        /// passed as first argument; ShowRetrievedEntries later casts each result group's Tag back
        /// to GroupedInstancesItem. Flat mode yields a single group over all ids.
        /// </summary>
        private InstancesGroup[] GetInstancesGroups()
        {
            if (IsGrouped)
            {
                GroupedInstancesItem[] items = m_instanceScatter.GetAvailableItems();
                return Array.ConvertAll<GroupedInstancesItem, InstancesGroup>(items, delegate(GroupedInstancesItem item)
                {
                    return new InstancesGroup(item, item.InstanceIds, item.RetrievedInstances);
                });
            }
            return new InstancesGroup[] { new InstancesGroup(null, m_allInstanceIds, m_retrievedInstances) };
        }

        /// <summary>
        /// Entry collections the refresh loops walk: one per available group, or the tree's single
        /// collection.
        /// </summary>
        private EntryCollection<InstanceEntry>[] GetEntryArrays()
        {
            if (IsGrouped)
            {
                GroupedInstancesItem[] items = m_instanceScatter.GetAvailableItems();
                return Array.ConvertAll<GroupedInstancesItem, EntryCollection<InstanceEntry>>(items, delegate(GroupedInstancesItem item)
                {
                    return item.Instances;
                });
            }
            return new EntryCollection<InstanceEntry>[] { m_instanceTree.Instances };
        }

        private IInstancesView ActiveView
        {
            get
            {
                if (!IsGrouped)
                    return m_instanceTree;
                return m_instanceScatter;
            }
        }

        /// <summary>
        /// Pushes the groups to the scatter with summary flags and then requests entries, all in
        /// one update batch. m_groups must be non-null here.
        /// </summary>
        private void UpdateGroupsView()
        {
            using (UpdateHandle updateHandle = UpdateTarget.BeginUpdate())
            {
                var metaFlags = new InstancesSummaryFlags();
                CalculateMetaFlags(metaFlags);

                // HasAllArrayUsage starts true only when groups exist and is cleared by any group
                // without an array component count. With three groups of which two are arrays,
                // HasAnyArrayUsage ends true and HasAllArrayUsage false.
                if (m_groups.Length > 0)
                    metaFlags.HasAllArrayUsage = true;
                foreach (GroupedInstancesItem item in m_groups)
                {
                    if (item.ArrayComponentsCount.HasValue)
                        metaFlags.HasAnyArrayUsage = true;
                    else
                        metaFlags.HasAllArrayUsage = false;

                    // A null leak count counts as zero, so only a group with at least one leaking
                    // instance sets HasMemLeak.
                    if (item.MemoryLeakInstancesCount.GetValueOrDefault() > 0)
                        metaFlags.HasMemLeak = true;
                }
                m_instanceScatter.UpdateItems(m_groups, metaFlags);
                RequestEntries(false);
            }
        }

        /// <summary>
        /// Applies retrieval results. Grouped: each result goes to the item in its Tag, then group
        /// maxima are recomputed. Flat: only the first result is used and its ids, retrieval state
        /// and total are kept for the info text. Afterwards the info string is refreshed and
        /// InstancesTypeChanged is raised.
        /// </summary>
        private void ShowRetrievedEntries(IList<InstancesGroupResult> results)
        {
            if (IsGrouped)
            {
                m_instanceScatter.Analyzer = MainPresenter.Analyzer;
                foreach (InstancesGroupResult result in results)
                {
                    var item = (GroupedInstancesItem)result.Group.Tag;
                    List<InstanceEntry> entries = CreateEntries(result);
                    m_instanceScatter.UpdateItemEntries(item, entries, result.Flags);
                }
                this.UpdateItemGroups();
            }
            else
            {
                InstancesGroupResult result = results[0];
                m_instanceTree.Analyzer = MainPresenter.Analyzer;
                m_shownInstanceIds = result.InstanceIds;
                m_retrievedInstances = result.RetrievedInstances;
                m_maxInstancesCount = result.TotalCount;
                List<InstanceEntry> entries = CreateEntries(result);
                using (UpdateHandle updateHandle = UpdateTarget.BeginUpdate())
                {
                    m_instanceTree.UpdateEntries(entries, result.Flags);
                }
            }
            UpdateInfoString();
            if (this.InstancesTypeChanged != null)
                this.InstancesTypeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds one entry per id, in the order of the list; a null compared info yields no
        /// instance entries. A partial retrieval then adds a placeholder entry: false for
        /// SomePartial, true for AllRemovedPartial.
        /// </summary>
        private static List<InstanceEntry> CalculateEntries(IList<TypeInstanceId> instanceIds, RetrievedInstances retrievedInstances, ComparedTypeInfo comparedTypeInfo, ReferencesOption refsOption, DynamicInstanceFieldsRetriever fieldsRetriever, ProfilerComparison comparison, AnalysisResult analysisResult, NameProvider nameProvider)
        {
            var entries = new List<InstanceEntry>();
            var typeInfo = comparedTypeInfo;
            if (typeInfo != null)
            {
                for (int j = 0; j < instanceIds.Count; j++)
                {
                    TypeInstance instance = comparison.GetTypeInstance(instanceIds[j]);
                    InstanceEntry entry = CalculateInstanceEntry(instance, comparedTypeInfo, refsOption, fieldsRetriever, comparison, nameProvider);
                    entries.Add(entry);
                }
            }

            if (retrievedInstances == RetrievedInstances.SomePartial)
            {
                entries.Add(new InstanceEntry(false));
            }
            else if (retrievedInstances == RetrievedInstances.AllRemovedPartial)
            {
                entries.Add(new InstanceEntry(true));
            }
            return entries;
        }

        /// <summary>
        /// Builds one row. The referrer count adds the identified root referrers to the referrers
        /// under the given option, so 3 referrers plus 1 root give 4. Only primitives and value
        /// types get a value string. Age is measured against the GC count of the instance's
        /// runtime.
        /// </summary>
        private static InstanceEntry CalculateInstanceEntry(TypeInstance instance, ComparedTypeInfo compareInfo, ReferencesOption refsOption, DynamicInstanceFieldsRetriever dynamicFieldsRetr, ProfilerComparison comparison, NameProvider nameProvider)
        {
            bool isNew = instance.IsNew;
            int refs = instance.GetReferrersCount(refsOption);
            refs += instance.IdentifiedRootReferrersCount;

            AnalysisInfoLevel? level = dynamicFieldsRetr.GetAnalysisIssue(instance.InstanceId);
            int gcCount = comparison.GetGcCount(instance.Runtime);
            ManagedType instanceType = instance.ManagedType;
            string valueString = null;
            if (instanceType.IsPrimitive || instanceType.IsValueType)
                valueString = dynamicFieldsRetr.GetValueString(instance);

            var instanceEntry = new InstanceEntry(
                nameProvider,
                isNew,
                instance.IsDisposed,
                instance.IsMemoryLeak,
                instance.InstanceId,
                valueString,
                instance.ManagedType,
                refs,
                instance.Size,
                dynamicFieldsRetr.GetReachableInstances(instance.InstanceId),
                dynamicFieldsRetr.GetHeldInstances(instance.InstanceId),
                instance.GetAge(gcCount), level,
                instance.InstanceAddress
                );

            // Arrays get their usage and GC-handle pseudo instances get a root kind; other types
            // get neither.
            if (instanceType.IsArray)
            {
                instanceEntry.m_arrayUsage = instance.GetArrayUsage();
            }
            else if (instanceType.IsGCHandlePseudoType)
            {
                GCHandleRootReferrer root = comparison.GetRootFromGCHandle(instance.InstanceId);
                // A handle with no root found is shown with the Unknown root kind.
                RootFlags rootKind = root != null ? root.RootFlags : RootFlags.Unknown;
                instanceEntry.m_rootKind
                    = new GCRootKind(rootKind);
            }
            return instanceEntry;
        }

        /// <summary>
        /// Returns the highest issue level for the id, by enum value; with issues at two levels the
        /// larger one wins. It returns null when the dictionary is null, the id is missing or its
        /// list is empty.
        /// </summary>
        private static AnalysisInfoLevel? GetTypeAnalysisIssue(
            TypeInstanceId instanceId, IDictionary<TypeInstanceId, CompactList<FoundAnalysisIssue>> dictionary)
        {
            CompactList<FoundAnalysisIssue> issues;
            AnalysisInfoLevel? maxLevel = null;
            if (dictionary != null && dictionary.TryGetValue(instanceId, out issues))
            {
                foreach (var issue in issues)
                {
                    if (!maxLevel.HasValue || maxLevel.Value < issue.Level)
                        maxLevel = issue.Level;
                }
            }
            return maxLevel;
        }

        /// <summary>
        /// Shown only in flat mode, with both a type and something to report. With 5000 instances
        /// only partly retrieved and a size error, the text is the truncation line, a newline, then
        /// the error.
        /// </summary>
        private void UpdateInfoString()
        {
            if (!IsGrouped)
            {
                if (m_retrievedInstances != RetrievedInstances.All || m_sizesError != null)
                {
                    if (m_comparedTypeInfo != null)
                    {
                        var builder = new StringBuilder();
                        if (m_retrievedInstances != RetrievedInstances.All)
                        {
                            builder.AppendFormat(NpmFormatting.Provider,
                                "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.",
                                MaxShownInstances, m_maxInstancesCount);
                        }
                        if (m_sizesError != null)
                        {
                            if (builder.Length > 0)
                                builder.Append(Environment.NewLine);
                            builder.Append(m_sizesError);
                        }
                        m_instanceTree.InfoString = builder.ToString();
                        // Returning here keeps the text; every other path, grouped mode included,
                        // clears it.
                        return;
                    }
                }
            }
            m_instanceTree.InfoString = null;
        }

        /// <summary>
        /// Drops both issue caches before refetching, so RetrieveAnalysisIssues fetches everything
        /// again.
        /// </summary>
        protected internal override void ClearCachedData()
        {
            base.ClearCachedData();

            m_instanceIssueLevels = null;
            m_typeIssuesResult = null;

            RetrieveAnalysisIssues();
        }

        /// <summary>
        /// Starts a reachable-size run over all ids only while the column is shown, no run is
        /// active, sizes aren't complete and ids exist. Hiding the column cancels a running
        /// calculation. The label is updated in both cases.
        /// </summary>
        private void TryCalculateSizes()
        {
            if (ActiveView.ShowReachableInstances)
            {
                if (!m_sizesComplete && m_calcSizesAsync == null && m_allInstanceIds != null)
                {
                    m_partial = true;
                    m_lastUpdateSizesTime = TickCount.Now;
                    // The calculation fills m_sizesDictionary in place, which is why readers lock
                    // it.
                    m_calcSizesAsync = Comparison.CalculateSizeWithChildrenAsync(
                        m_allInstanceIds, m_sizesDictionary, null, null);
                    OperationsView.AddOperation(m_calcSizesAsync);
                    m_calcSizesAsync.ProgressChanged += m_calcSizesAsync_ProgressChanged;
                    m_calcSizesAsync.Completed += m_calcSizesAsync_Completed;
                }
            }
            else
                StopSizeCalculation();

            UpdateCalcLabel();
        }

        /// <summary>
        /// Cancels under the dictionary lock, so the cancel waits for any reader holding it.
        /// Returns whether a run was active.
        /// </summary>
        private bool StopSizeCalculation()
        {
            if (m_calcSizesAsync != null)
            {
                lock (m_sizesDictionary)
                {
                    m_calcSizesAsync.Cancel();
                }
                m_calcSizesAsync = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Size work takes priority in the label; when neither run is active the description is
        /// left as it is.
        /// </summary>
        private void UpdateCalcLabel()
        {
            if (m_calcSizesAsync != null)
            {
                if (!m_partial)
                    m_instanceTree.InstancesDescription = "Investigating reachable instances for included instances...";
                else
                    m_instanceTree.InstancesDescription = "Investigating reachable instances for all instances...";
            }
            else if (m_calcHeldBytesAsync != null)
                m_instanceTree.InstancesDescription = "Investigating held instances...";
        }

        /// <summary>
        /// Events from an older run are ignored. Refreshes only when the run has a pending result
        /// and the interval has passed since the last refresh.
        /// </summary>
        void m_calcSizesAsync_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
        {
            if (sender == m_calcSizesAsync && m_calcSizesAsync.HasPendingResult)
            {
                var now = TickCount.Now;
                if ((now - m_lastUpdateSizesTime) >= UpdateDataInterval)
                {
                    TryRefreshCalculations();
                    m_lastUpdateSizesTime = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Ignores stale senders and clears the field. On a result: a run not marked partial
        /// refreshes and either continues over all ids, when the shown ids are a different list, or
        /// completes. A partial run completes and re-requests entries. An error sets a message,
        /// with its own text for out-of-memory; a run ending with neither only updates the label.
        /// </summary>
        void m_calcSizesAsync_Completed(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (sender == m_calcSizesAsync)
            {
                m_calcSizesAsync = null;
                if (e.HasResult)
                {
                    bool isComplete = !m_partial;
                    m_sizesError = null;
                    if (isComplete)
                    {
                        TryRefreshCalculations();
                        if (m_shownInstanceIds != m_allInstanceIds)
                        {
                            // Continue with the sizes of all instances.
                            m_partial = true;
                            m_lastUpdateSizesTime = TickCount.Now;
                            m_calcSizesAsync = Comparison.CalculateSizeWithChildrenAsync(
                                m_allInstanceIds, m_sizesDictionary, null, null);
                            OperationsView.AddOperation(m_calcSizesAsync);
                            m_calcSizesAsync.ProgressChanged += m_calcSizesAsync_ProgressChanged;
                            m_calcSizesAsync.Completed += m_calcSizesAsync_Completed;
                        }
                        else
                        {
                            CompleteSizeCalculation();
                        }
                    }
                    else
                    {
                        CompleteSizeCalculation();
                        RequestEntries(true);
                    }
                }
                else if (e.Error != null)
                {
                    if (e.Error is OutOfMemoryException)
                        m_sizesError = "ERROR! Not enough memory to calculate \"Size (with children)\"";
                    else
                    {
                        m_sizesError = "ERROR! Failed to calculate \"Size (with children)\"";
                    }
                    UpdateInfoString();
                }

                UpdateCalcLabel();
            }
        }

        /// <summary>
        /// Marks sizes complete and reports a gap without replacing an earlier error: 1000 ids with
        /// 998 sizes set the "at least one instance" error.
        /// </summary>
        private void CompleteSizeCalculation()
        {
            m_sizesComplete = true;
            if (m_sizesDictionary.Count < m_allInstanceIds.Count && m_sizesError == null)
            {
                m_sizesError = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
                UpdateInfoString();
            }
        }

        /// <summary>
        /// Marks the groups as needing reachable maxima. When the view is sorted by reachable size,
        /// entries are requested again so the order follows; otherwise values are copied into
        /// entries in place, and each collection raises one change event only if some value
        /// changed. Grouped mode then recomputes group maxima.
        /// </summary>
        private void TryRefreshCalculations()
        {
            if (m_sizesDictionary != null)
            {
                m_updatedInstancesGroups = true;
                if (ActiveView.IsSortedByReachable)
                {
                    RequestEntries(true);
                }
                else
                {
                    // Loop through the entries and update the reachable values
                    EntryCollection<InstanceEntry>[] entriesArray = GetEntryArrays();
                    foreach (var entries in entriesArray)
                    {
                        bool aChange = false;
                        foreach (InstanceEntry entry in entries)
                        {
                            ExtendedSize value;
                            lock (m_sizesDictionary)
                            {
                                if (m_sizesDictionary.TryGetValue(entry.InstanceId, out value))
                                {
                                    if (!entry.ReachableInstances.HasValue ||
                                        entry.ReachableInstances.Value != value)
                                    {
                                        entry.ReachableInstances = value;
                                        aChange = true;
                                    }
                                }
                            }
                        }
                        if (aChange)
                            entries.RaiseItemsChanged();
                    }
                }
                if (IsGrouped)
                {
                    UpdateItemGroups();
                }
            }
        }

        /// <summary>
        /// Held counterpart of TryCalculateSizes; it also requires a compared info before starting,
        /// and hiding the column stops a running calculation.
        /// </summary>
        private void TryCalculateHeldBytes()
        {
            if (ActiveView.ShowHeldInstances)
            {
                if (!m_heldComplete && m_calcHeldBytesAsync == null && m_allInstanceIds != null
                    && m_comparedTypeInfo != null)
                {
                    m_lastUpdateHeldTime = TickCount.Now;
                    m_calcHeldBytesAsync = Comparison.CalculateHeldBytesAsync(
                        m_allInstanceIds, null, null);
                    OperationsView.AddOperation(m_calcHeldBytesAsync);
                    m_calcHeldBytesAsync.ProgressChanged += m_calcHeldBytesAsync_ProgressChanged;
                    m_calcHeldBytesAsync.Completed += m_calcHeldBytesAsync_Completed;
                }
            }
            else
                StopHeldCalculation();

            UpdateCalcLabel();
        }

        /// <summary>
        /// Like the sizes handler, a stale sender is ignored; the field is cleared whether the
        /// run ended with a result or not.
        /// </summary>
        void m_calcHeldBytesAsync_Completed(object sender, OperationCompletedEventArgs e)
        {
            if (sender == m_calcHeldBytesAsync)
            {
                m_calcHeldBytesAsync = null;
                if (e.HasResult)
                {
                    m_heldComplete = true;
                    TryRefreshCalculationsHeld();
                }
            }
            UpdateCalcLabel();
        }

        /// <summary>
        /// Same throttle as the size progress handler, keyed on m_lastUpdateHeldTime.
        /// </summary>
        void m_calcHeldBytesAsync_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
        {
            if (sender == m_calcHeldBytesAsync)
            {
                if (m_calcHeldBytesAsync.HasPendingResult)
                {
                    TickCount now = TickCount.Now;
                    if ((now - m_lastUpdateHeldTime) >= UpdateDataInterval)
                    {
                        TryRefreshCalculationsHeld();
                        m_lastUpdateHeldTime = TickCount.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Writes to the comparison's held dictionary are suspended while cancelling and resumed in
        /// finally, even if Cancel throws. Returns whether a run was active.
        /// </summary>
        private bool StopHeldCalculation()
        {
            if (m_calcHeldBytesAsync != null)
            {
                Comparison.HeldInstances.SuspendWrite();
                try
                {
                    m_calcHeldBytesAsync.Cancel();
                }
                finally
                {
                    Comparison.HeldInstances.ResumeWrite();
                }

                m_calcHeldBytesAsync = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Held counterpart of TryCalculateSizes' refresh, reading the comparison's held dictionary
        /// under its own lock; nothing happens when that dictionary is null.
        /// </summary>
        private void TryRefreshCalculationsHeld()
        {
            CachedCountDictionary heldDictionary = Comparison.HeldInstances;
            if (heldDictionary != null)
            {
                m_updatedInstancesGroupsHeld = true;
                if (ActiveView.IsSortedByHeld)
                {
                    RequestEntries(true);
                }
                else
                {
                    // Loop through the entries and update the held values
                    EntryCollection<InstanceEntry>[] entriesArray = GetEntryArrays();
                    foreach (var entries in entriesArray)
                    {
                        bool aChange = false;

                        foreach (InstanceEntry entry in entries)
                        {
                            ExtendedSize value;
                            lock (heldDictionary)
                            {
                                if (heldDictionary.TryGetValue(entry.InstanceId, out value))
                                {
                                    if (!entry.HeldInstances.HasValue ||
                                        entry.HeldInstances.Value != value)
                                    {
                                        entry.HeldInstances = value;
                                        aChange = true;
                                    }
                                }
                            }
                        }
                        if (aChange)
                            entries.RaiseItemsChanged();
                    }
                }
                if (IsGrouped)
                {
                    UpdateItemGroups();
                }
            }
        }

        /// <summary>
        /// Collects the groups still missing a maximum that is both shown and flagged as changed,
        /// then recomputes them in the background, cancelling a previous run.
        /// </summary>
        void UpdateItemGroups()
        {
            //
            // Update held and reachable sizes of the grouped items
            //
            bool doReachable = m_instanceScatter.ShowReachableInstances && m_updatedInstancesGroups;
            bool doHeld = m_instanceScatter.ShowHeldInstances && m_updatedInstancesGroupsHeld;

            var itemsToBeUpdated = new List<GroupedInstancesItem>();
            foreach (GroupedInstancesItem item in m_instanceScatter.Items)
            {
                if ((doHeld && !item.MaxHeldBytesCount.HasValue) ||
                    (doReachable && !item.MaxReachableInstancesCount.HasValue))
                {
                    itemsToBeUpdated.Add(item);
                }
            }

            if (itemsToBeUpdated.Count > 0)
            {
                if (m_updateItemsGroupsHeldAsync != null)
                    m_updateItemsGroupsHeldAsync.Cancel();

                // Update items
                m_updateItemsGroupsHeldAsync = Comparison.ExecuteAsync<List<GroupsUpdateItem>>(
                    new OperationInfo("Updating grouped items"),
                    new AsyncWorkerMethodInvoker<List<GroupsUpdateItem>>(delegate(AsyncWorkerBase worker)
                    {
                        var resultList = new List<GroupsUpdateItem>();
                        foreach (var item in itemsToBeUpdated)
                        {
                            var updateItem = GetUpdateItems(item, worker);
                            if (updateItem != null)
                                resultList.Add(updateItem);
                        }
                        return resultList;
                    }),
                    new AsyncCallback<List<GroupsUpdateItem>>(delegate(AsyncOp<List<GroupsUpdateItem>> op)
                    {
                        // On a result, each group takes the values that were found; both change
                        // flags are cleared, and the scatter raises one change event if any group
                        // changed.
                        if (op.HasResult)
                        {
                            m_updateItemsGroupsHeldAsync = null;
                            bool changed = false;
                            foreach (GroupsUpdateItem updateItem in op.Result)
                            {
                                GroupedInstancesItem group = updateItem.Group;
                                if (updateItem.Held.HasValue && group.AssignHeld(updateItem.Held.Value))
                                    changed = true;
                                if (updateItem.Reachable.HasValue && group.AssignReachable(updateItem.Reachable.Value))
                                    changed = true;
                            }
                            m_updatedInstancesGroupsHeld = false;
                            m_updatedInstancesGroups = false;
                            if (changed)
                                m_instanceScatter.Items.RaiseItemsChanged();
                        }
                    }));
            }
        }

        /// <summary>
        /// Takes the maxima of held and reachable sizes over a group's ids. For held bytes 100, 400
        /// and 250 the group gets 400. One id without a held value makes Held null; one without a
        /// reachable value makes Reachable null. The loop stops once both are invalid, and null is
        /// returned when neither is known.
        /// </summary>
        GroupsUpdateItem GetUpdateItems(GroupedInstancesItem group, AsyncWorkerBase worker)
        {
            int maxHeldInstCount = 0;
            long maxHeldBytes = 0;
            bool heldValid = true;
            int maxReachableInstCount = 0;
            long maxReachableBytes = 0;
            bool reachableValid = true;

            CachedCountDictionary heldDic = Comparison.HeldInstances;
            foreach (TypeInstanceId instanceId in group.InstanceIds)
            {
                // Allows a cancelled group update to stop between ids.
                worker.CheckCancelled();

                if (heldValid)
                {
                    ExtendedSize heldSize;
                    lock (heldDic)
                    {
                        if (heldDic.TryGetValue(instanceId, out heldSize))
                        {
                            maxHeldInstCount = Math.Max(heldSize.InstancesCount, maxHeldInstCount);
                            maxHeldBytes = Math.Max(heldSize.BytesCount, maxHeldBytes);
                        }
                        else
                        {
                            //Don't use held at all, since we don't have all of them.
                            heldValid = false;
                        }
                    }
                }
                if (reachableValid)
                {
                    ExtendedSize reachableSize;
                    lock (m_sizesDictionary)
                    {
                        if (m_sizesDictionary.TryGetValue(instanceId, out reachableSize))
                        {
                            maxReachableInstCount = Math.Max(reachableSize.InstancesCount, maxReachableInstCount);
                            maxReachableBytes = Math.Max(reachableSize.BytesCount, maxReachableBytes);
                        }
                        else
                        {
                            reachableValid = false;
                        }
                    }
                }

                if (!(heldValid || reachableValid))
                    break;
            }

            if (heldValid || reachableValid)
            {
                GroupsUpdateItem summaryItem = new GroupsUpdateItem();
                summaryItem.Group = group;
                summaryItem.Held = heldValid ? new ExtendedSize(maxHeldInstCount, maxHeldBytes) : (ExtendedSize?)null;
                summaryItem.Reachable = reachableValid ? new ExtendedSize(maxReachableInstCount, maxReachableBytes) : (ExtendedSize?)null;
                return summaryItem;
            }
            return null;
        }

        /// <summary>
        /// Gives each grouped item the issues of its type; types without issues, or missing issue
        /// results, get null.
        /// </summary>
        private void UpdateItemGroupsAnalysisIssues()
        {
            // Assign the type analysis issues to the grouped items.
            if (IsGrouped)
            {
                using (UpdateHandle updateHandle = UpdateTarget.BeginUpdate())
                {
                    foreach (GroupedInstancesItem item in this.m_instanceScatter.Items)
                    {
                        FoundAnalysisIssue[] typeIssues = null;
                        if (m_typeIssuesResult != null)
                        {
                            m_typeIssuesResult.TryGetValue(item.Type, out typeIssues);
                        }
                        item.AssignAnalysisIssues(typeIssues);
                    }
                    m_instanceScatter.Items.RaiseItemsChanged();
                }
            }
        }

        /// <summary>
        /// Sets or clears the analysis level on every entry of every collection and raises one
        /// change event per collection; m_instanceIssueLevels must be non-null.
        /// </summary>
        private void UpdateInstancesAnalysisIssues()
        {
            using (UpdateHandle uptHandle = UpdateTarget.BeginUpdate())
            {
                foreach (var instanceEntries in GetEntryArrays())
                {
                    foreach (var instanceEntry in instanceEntries)
                    {
                        AnalysisInfoLevel level;
                        if (m_instanceIssueLevels.TryGetValue(instanceEntry.InstanceId, out level))
                            instanceEntry.SetAnalysisIssue(new AnalysisInfoLevel?(level));
                        else
                            instanceEntry.SetAnalysisIssue(null);
                    }
                    instanceEntries.RaiseItemsChanged();
                }
            }
        }

        /// <summary>
        /// Skipped while UpdateTarget is in an update batch; otherwise entries are requested again.
        /// </summary>
        private void ColumnPresenter_ModelChanged(object sender, EventArgs e)
        {
            if (!UpdateTarget.IsUpdating)
            {
                RequestEntries(true);
            }
        }

        private void DataControl_SelectionChanged(object sender, EventArgs e)
        {
            if (this.SelectionChanged != null)
                this.SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A column change may show or hide the held or reachable columns, so each calculation is
        /// started or stopped to match.
        /// </summary>
        private void ColumnPresenter_ColumnsChanged(object sender, EventArgs e)
        {
            TryCalculateHeldBytes();
            TryCalculateSizes();
        }

        /// <summary>
        /// Only the group op still stored is accepted. On a result the groups are stored,
        /// calculations are started if needed, then the view and the type issues are updated.
        /// </summary>
        private void UpdateItemsGroupsCompleted(AsyncOp<GroupedInstancesItem[]> op)
        {
            if (m_updateItemsGroupsAsync == op)
            {
                m_updateItemsGroupsAsync = null;
                if (op.HasResult)
                {
                    m_groups = op.Result;
                    TryCalculateSizes();
                    TryCalculateHeldBytes();
                    UpdateGroupsView();
                    UpdateItemGroupsAnalysisIssues();
                }
            }
        }

        public override ICommandProvider CreateProvider()
        {
            return base.CreateProvider();
        }

        /// <summary>
        /// After the base disposal, stops both calculations and detaches every handler from the
        /// tree, the scatter and the grouping item.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            StopHeldCalculation();
            StopSizeCalculation();
            m_instanceTree.InstancesChanged -= ColumnPresenter_ModelChanged;
            m_instanceTree.SelectionChanged -= DataControl_SelectionChanged;
            m_instanceTree.ColumnsChanged -= this.ColumnPresenter_ColumnsChanged;
            m_instanceScatter.ItemsLayouted -= ScatterPresenter_LayoutCompleted;
            m_instanceScatter.SelectionChanged -= DataControl_SelectionChanged;
            m_groupingItem.PropertyChanged -= this.ColumnPresenter_GroupingChanged;
        }

        #endregion

        #region Properties

        bool IsGrouped
        {
            get
            {
                // Grouping needs both the group-by option and a filter, so a single type is always
                // shown flat.
                return m_groupingItem.GroupByType && m_instancesType == TypeInstancesType.Filter;
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Summary of one group's maxima; a null size means not every instance of the group had a
        /// value.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        sealed class GroupsUpdateItem
        {
            public GroupedInstancesItem Group;
            public ExtendedSize? Held;
            public ExtendedSize? Reachable;
        }

        /// <summary>
        /// Looks up the per-instance columns (reachable, held, analysis level and value text) from
        /// the stores given at construction, and caches value strings by instance id.
        /// </summary>
        sealed class DynamicInstanceFieldsRetriever : IDynamicInstanceFieldsRetriever
        {
            private ProfilerComparison m_session;
            private NameProvider m_nameprovider;
            IDictionary<TypeInstanceId, ExtendedSize> m_sizesDictionary;
            CachedCountDictionary m_heldInstances;
            IDictionary<TypeInstanceId, AnalysisInfoLevel> m_issues;
            Dictionary<TypeInstanceId, string> m_stringsDictionary;

            internal DynamicInstanceFieldsRetriever(ProfilerComparison session,
                NameProvider nameProvider,
                IDictionary<TypeInstanceId, ExtendedSize> sizesDictionary,
                CachedCountDictionary heldInstances,
                IDictionary<TypeInstanceId, AnalysisInfoLevel> issues,
                bool stringDictionary)
            {
                m_stringsDictionary = new Dictionary<TypeInstanceId, string>();
                m_session = session;
                m_sizesDictionary = sizesDictionary;
                m_heldInstances = heldInstances;
                m_issues = issues;
                m_nameprovider = nameProvider;
            }

            public ExtendedSize? GetReachableInstances(TypeInstanceId instanceId)
            {
                ExtendedSize ret;
                // Reads under a lock on the dictionary, the same guard the presenter uses around
                // its size dictionary.
                lock (m_sizesDictionary)
                {
                    if (m_sizesDictionary.TryGetValue(instanceId, out ret))
                        return ret;
                    return null;
                }
            }

            public ExtendedSize? GetHeldInstances(TypeInstanceId instanceId)
            {
                ExtendedSize ret;
                // A null held store, or an id missing from it, gives null.
                if (m_heldInstances != null && m_heldInstances.TryGetValue(instanceId, out ret))
                    return ret;

                return null;
            }

            public AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId instanceId)
            {
                AnalysisInfoLevel ret;
                if (m_issues != null && m_issues.TryGetValue(instanceId, out ret))
                    return ret;
                return null;
            }

            /// <summary>
            /// Returns a cached string first. Otherwise the type is looked up through the accessor,
            /// and the full instance is loaded only for primitives and value types; other types
            /// give null.
            /// </summary>
            public string GetValueString(TypeInstanceId instanceId)
            {
                string value;
                if (m_stringsDictionary.TryGetValue(instanceId, out value))
                    return value;

                TypeInstanceAccessor accessor = m_session.GetTypeInstanceAccessor(instanceId);
                ManagedType type = m_session.PrimarySession.GetManagedType(accessor.TypeId);
                if (type.IsPrimitive || type.IsValueType)
                {
                    TypeInstance instance = m_session.GetTypeInstance(instanceId);
                    return GetValueString(instance);
                }
                return null;
            }

            /// <summary>
            /// Builds the single-line description without JSON strings and caches it; the earlier
            /// lookup keeps Add from meeting a duplicate key. Reference types give null and are not
            /// cached.
            /// </summary>
            internal string GetValueString(TypeInstance instance)
            {
                if (instance != null)
                {
                    string str;
                    if (m_stringsDictionary.TryGetValue(instance.InstanceId, out str))
                        return str;

                    ManagedType type = instance.ManagedType;
                    if (type.IsPrimitive || type.IsValueType)
                    {
                        string singleLineValue;
                        string multiLineValue;
                        ClientUtilities.GetDescription(m_session, m_nameprovider, instance,
                            new DescriptionOptions() { NoJsonString = true }, out singleLineValue, out multiLineValue);
                        m_stringsDictionary.Add(instance.InstanceId, singleLineValue);
                        return singleLineValue;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Matches instances whose call stack equals the stored one up to the depth under the
        /// visibility level; a null stack on either side never matches.
        /// </summary>
        sealed class CallStackPredicate
        {
            private readonly ProfilerSession m_session;
            private readonly CallStack m_callStack;
            private readonly int m_depth;
            private readonly FunctionVisibilityLevel m_visibility;

            internal CallStackPredicate(ProfilerSession session, CallStack callStack, int depth, FunctionVisibilityLevel visibility)
            {
                m_session = session;
                m_callStack = callStack;
                m_visibility = visibility;
                m_depth = depth;
            }

            internal bool Match(TypeInstance instance)
            {
                CallStack callStack = instance.CallStack;
                return callStack != null && m_callStack != null
                    && m_session.CallStacksEquals(m_callStack, callStack, m_depth, m_visibility);
            }
        }

        /// <summary>
        /// Matches instances whose id the root path info contains; a null info never matches.
        /// </summary>
        sealed class RootPathPredicate
        {
            private readonly TypeRootPathInfo m_rootPathInfo;

            internal RootPathPredicate(TypeRootPathInfo rootPathInfo)
            {
                m_rootPathInfo = rootPathInfo;
            }

            internal bool Match(TypeInstance instance)
            {
                return m_rootPathInfo != null && m_rootPathInfo.Contains(instance.InstanceId);
            }
        }

        /// <summary>
        /// Matches ids contained in the collection; a null collection never matches.
        /// </summary>
        sealed class InstanceIdsPredicate
        {
            private readonly ICollection<TypeInstanceId> m_instanceIds;

            internal InstanceIdsPredicate(ICollection<TypeInstanceId> instanceIds)
            {
                m_instanceIds = instanceIds;
            }

            internal bool Match(TypeInstanceId instanceId)
            {
                if (m_instanceIds == null)
                    return false;
                return m_instanceIds.Contains(instanceId);
            }
        }

        #endregion
    }
}
