/*
 * Shows the heap instances of one compared type or filter, either as a flat list or grouped by
 * managed type, and switches between two views to do it. SetComparison is the entry point: it
 * cancels background work, resets all per-comparison state, and then starts either the grouping
 * operation or a direct instance update, followed by analysis-issue loading. Background operations
 * compute each instance's size with children (reachable) and its held bytes. Their progress
 * handlers push partial values into the displayed rows at most once per WaitForProgressUpdated
 * interval. In grouped mode a further operation aggregates per-group maxima from those values. The
 * shared size dictionaries are locked when read because the background operations fill them, and
 * nested helper classes filter, format, group and load issues on worker threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using i;
using s;

namespace MemoryProfilerUi
{
    /// <summary>
    /// Presents data about a set of instances of the same type
    /// </summary>
    internal sealed partial class TypeInstancesPresenter : PresenterBase, IInstancesPresenter, IPresenterComponent, IDisposable
    {
        /// <summary>
        /// Raised by View_SelectionChanged when the selection changes in either view, so listeners
        /// can read GetInstanceIds or SelectedInstanceId again.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Handlers are combined into the multicast delegate m_completedHandler. Adding the same
        /// delegate twice registers it twice, and each removal takes out one occurrence.
        /// </summary>
        public void AddCompletedHandler(EventHandler handler)
        {
            m_completedHandler += handler;
        }

        public void RemoveCompletedHandler(EventHandler handler)
        {
            m_completedHandler -= handler;
        }

        /// <summary>
        /// Binds three commands on the given view, each pairing a process handler with an update
        /// handler that decides the command's enabled or visible state. Instance and type details
        /// are processed by this presenter. Selecting instances is processed by a
        /// ShowDetailsCommandHandler that holds both the view and the presenter.
        /// </summary>
        private void SetCommandBindings(IInstanceSelectionView viewItems)
        {
            // The handler keeps its own view reference because UpdateShowDetails asks that view
            // for its selection, not the presenter's active view.
            ShowDetailsCommandHandler showDetailsHandler = new ShowDetailsCommandHandler();
            showDetailsHandler.View = viewItems;
            showDetailsHandler.Presenter = this;

            viewItems.CommandBindings.Add(new UICommandBinding(
                                                  CommandIds.ShowInstanceDetails,
                                                  new ProcessUICommandEventHandler(this.ShowInstanceDetailsGridProcessed),
                                                  new UpdateUICommandEventHandler(UpdateStandardSelectInstanceCommand)));

            viewItems.CommandBindings.Add(new UICommandBinding(
                                                  CommandIds.ShowTypeDetails,
                                                  new ProcessUICommandEventHandler(this.ShowTypeDetailsGridProcessed),
                                                  new UpdateUICommandEventHandler(this.UpdateSelectFilterGridCommand)));

            viewItems.CommandBindings.Add(new UICommandBinding(
                                                  CommandIds.SelectInstances,
                                                  new ProcessUICommandEventHandler(showDetailsHandler.ShowSelectedInstancesProcessed),
                                                  new UpdateUICommandEventHandler(showDetailsHandler.UpdateShowDetails)));
        }

        /// <summary>
        /// A settings change such as group-by-type can switch between grouped and flat display, so
        /// visibility is recomputed, and that may reload the comparison.
        /// </summary>
        private void GridSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateViewVisibility();
        }

        /// <summary>
        /// Changing the group selection changes which instances the list shows, so the list is
        /// rebuilt. Like other non-refresh triggers it passes false; refresh requests and completed
        /// loads pass true.
        /// </summary>
        private void GroupedView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateInstances(false);
        }

        /// <summary>
        /// The command is enabled for exactly one selected instance and disabled for none or
        /// several. The update is marked as handled.
        /// </summary>
        private void UpdateSingleInstanceCommand(UpdateUICommandEventArgs cmdInfo)
        {
            cmdInfo.CommandUpdater.Enabled = GetSelectedInstances().Length == 1;
            cmdInfo.Handled = true;
        }

        /// <summary>
        /// Adapts a TypeInstance predicate to the TypeInstanceId predicate that the views accept.
        /// An id that the comparison cannot resolve to an instance (null) is excluded without
        /// calling match. The filter goes to the currently active view.
        /// </summary>
        public void FilterInstances(System.Predicate<TypeInstance> match)
        {
            // The comparison is copied into a local, so the delegate keeps using this comparison
            // object even if the base property later returns another.
            ProfilerComparison comparison = base.Comparison;
            Predicate<TypeInstanceId> idMatch = delegate(TypeInstanceId id)
            {
                TypeInstance instance = comparison.GetTypeInstance(id);
                return (instance != null && match(instance));
            };

            if (GroupedView)
            {
                ((IInstanceSelectionView)m_groupedView).SetInstanceFilter(idMatch);
            }
            else
            {
                ((IInstanceSelectionView)m_instancesView).SetInstanceFilter(idMatch);
            }
        }

        /// <summary>
        /// Uses the same view routing as FilterInstances, but the id predicate is applied without
        /// resolving instances.
        /// </summary>
        public void SetInstanceFilter(Predicate<TypeInstanceId> match)
        {
            if (GroupedView)
            {
                ((IInstanceSelectionView)m_groupedView).SetInstanceFilter(match);
            }
            else
            {
                ((IInstanceSelectionView)m_instancesView).SetInstanceFilter(match);
            }
        }

        /// <summary>
        /// Reads the selection from the flat instances view even in grouped mode. It returns
        /// TypeInstanceId.Empty when no entry is selected.
        /// </summary>
        public TypeInstanceId SelectedInstanceId
        {
            get
            {
                InstanceEntry instanceEntry = ((IInstanceSelectionView)m_instancesView).SelectedInstanceEntry;
                if (instanceEntry != null)
                {
                    return instanceEntry.InstanceId;
                }
                else
                {
                    return TypeInstanceId.Empty;
                }
            }
        }

        /// <summary>
        /// Upper bound on listed instances: 2000 when there is no filter settings object, otherwise
        /// the filter's setting. UpdateErrorMessage quotes this number in the truncation text, and
        /// FilterWorker copies it into the filter before filtering.
        /// </summary>
        private int MaxInstances
        {
            get
            {
                if (m_filter == null)
                {
                    return 2000;
                }
                else
                {
                    return m_filter.MaxInstances;
                }
            }
        }

        /// <summary>
        /// Returns the instances belonging to this type that have been selected in the view
        /// </summary>
        internal InstanceEntry[] GetSelectedInstances()
        {
            if (GroupedView)
            {
                m_groupedView.GetSelectedGroups();
                return ((IInstanceSelectionView)m_groupedView).GetSelectedInstances();
            }
            else
            {
                return ((IInstanceSelectionView)m_instancesView).GetSelectedInstances();
            }
        }

        /// <summary>
        /// When whole groups are selected in grouped view, the ids of every instance in those
        /// groups are concatenated in group order. For example, two selected groups with 3 and 5
        /// ids yield 8 ids. Otherwise the selected instance entries are mapped to their ids.
        /// </summary>
        public TypeInstanceId[] GetInstanceIds()
        {
            if (GroupedView && m_groupedView.IsGroupSelection)
            {
                List<TypeInstanceId> ungroupedIds = new List<TypeInstanceId>();
                GroupedInstancesItem[] selectedGroups = m_groupedView.GetSelectedGroups();
                foreach (GroupedInstancesItem item in selectedGroups)
                {
                    ungroupedIds.AddRange(item.InstanceIds);
                }

                return ungroupedIds.ToArray();
            }
            else
            {
                InstanceEntry[] selInst = GetSelectedInstances();
                Converter<InstanceEntry, TypeInstanceId> instanceEntryToInstanceIdConverter = InstanceEntryToInstanceIdConverter;
                // Array.ConvertAll keeps the selection order and returns an empty array when
                // nothing is selected.
                return Array.ConvertAll<InstanceEntry, TypeInstanceId>(selInst, instanceEntryToInstanceIdConverter);
            }
        }

        public override void ClearState()
        {
        }

        public override bool IsLoading
        {
            get
            {
                return base.IsLoading;
            }
        }

        /// <summary>
        /// Forwards the tri-state select-all box of the flat view. A null value is the third,
        /// neither-checked-nor-unchecked state.
        /// </summary>
        public Nullable<bool> SelectAllChecked
        {
            get
            {
                return ((IInstanceSelectionView)m_instancesView).SelectAllChecked;
            }
            set
            {
                ((IInstanceSelectionView)m_instancesView).SelectAllChecked = value;
            }
        }

        /// <summary>
        /// Copies the function list and matching options into a FunctionFilter, which also holds
        /// this presenter. Its Matches method is then applied as a TypeInstance filter to the
        /// active view.
        /// </summary>
        public void FilterByFunctions(FunctionBase[] functions, bool strictMatch, IncludeAllocations includeAllocations,
                                      FunctionVisibilityLevel visibilityLevel, FunctionVisibilityLevel testLevel)
        {
            FunctionFilter filter = new FunctionFilter();
            filter.Functions = functions;
            filter.StrictMatch = strictMatch;
            filter.IncludeAllocations = includeAllocations;
            filter.VisibilityLevel = visibilityLevel;
            filter.TestLevel = testLevel;
            filter.Presenter = this;
            this.FilterInstances(filter.Matches);
        }

        /// <summary>
        /// Keeps instances whose id the root path contains. A null pathInfo gives a filter that
        /// excludes every instance.
        /// </summary>
        public void FilterByRootPath(TypeRootPathInfo pathInfo)
        {
            RootPathFilter filter = new RootPathFilter(pathInfo);
            this.FilterInstances(filter.ContainsInstance);
        }

        /// <summary>
        /// Applies the id collection as the active view's instance filter. In grouped view it also
        /// hides every group whose type has none of the given instances. For example, ids of two
        /// strings and one int array leave only the string and int-array groups visible.
        /// </summary>
        public void FilterByIds(ICollection<TypeInstanceId> instanceIds)
        {
            InstanceIdFilter filter = new InstanceIdFilter(instanceIds);
            SetInstanceFilter(filter.IsIncluded);
            if (GroupedView)
            {
                ProfilerComparison comparison = base.Comparison;
                // Types go into a set, so many instances of one type add one entry; ids that no
                // longer resolve to an instance add nothing.
                InstanceSet2<ManagedType> types = new InstanceSet2<ManagedType>();
                foreach (TypeInstanceId instanceId in instanceIds)
                {
                    TypeInstance instance = comparison.GetTypeInstance(instanceId);
                    if (instance != null)
                    {
                        types.Add(instance.ManagedType);
                    }
                }

                m_groupedView.SetTypeFilter(delegate(ManagedType type)
                {
                    return types.Contains(type);
                });
            }
        }

        /// <summary>
        /// Shows exactly one of the two views. If the grouped state differs from the mode the
        /// current data was loaded for (m_wasGrouped), the comparison is reloaded with the same
        /// type info, ids and grouping mode. SetComparison updates m_wasGrouped before calling back
        /// here, so that nested call sees equal values and does not reload again.
        /// </summary>
        private void UpdateViewVisibility()
        {
            bool grouped = GroupedView;
            ((IInstanceSelectionView)m_groupedView).Visible = grouped;
            m_instancesView.Visible = !grouped;
            if (m_wasGrouped != grouped)
            {
                this.SetComparison(m_typeInfo, instanceIds, m_groupingMode);
            }
        }

        /// <summary>
        /// Grouped display needs both the filter's group-by-type setting and GroupingMode.ByType;
        /// if either is off, the flat list is used.
        /// </summary>
        private bool GroupedView
        {
            get
            {
                return m_filter.GroupByType && m_groupingMode == GroupingMode.ByType;
            }
        }

        /// <summary>
        /// Cancels every background operation before touching state, so completions of old
        /// operations find their fields cleared and ignore their results. It then clears cached
        /// results, shows both views empty with freshly computed summary flags, and starts loading.
        /// Grouped mode begins with the grouping operation, and flat mode builds the instance list
        /// directly. Issue loading and the error text update run in both modes.
        /// </summary>
        internal void SetComparison(ComparedTypeInfo typeInfo, ReadOnlyCollection<TypeInstanceId> typeInstanceIds, GroupingMode groupingMode)
        {
            CancelOperations(true);
            m_typeInfo = typeInfo;
            // A single managed type is recorded only when the type info covers exactly one type. A
            // filter spanning several types leaves it null, and then InitInstancesSummaryFlags
            // turns off the disposed and root-kind columns.
            if (typeInfo != null && typeInfo.Types.Count == 1)
            {
                m_managedType = typeInfo.Types[0];
            }
            else
            {
                m_managedType = null;
            }

            instanceIds = typeInstanceIds;
            m_groupedItems = null;
            m_includedInstanceIds = null;
            m_retrievedInstances = RetrievedInstances.None;
            m_instanceIssueLevels = null;
            m_typeIssues = null;
            // A new dictionary replaces the old one. Size-with-children operations receive this
            // object and fill it, and the presenter reads it under a lock.
            sizes = new Dictionary<TypeInstanceId, ExtendedSize>();
            errMsg = null;
            completeSizeWithChildren = false;
            isHeldInstancesCompleted = false;
            m_groupingMode = groupingMode;
            // Records the mode the loaded data belongs to. UpdateViewVisibility compares against
            // it to detect a mode switch.
            m_wasGrouped = GroupedView;
            UpdateViewVisibility();

            InstancesSummaryFlags flags = new InstancesSummaryFlags();
            InitGroupedSummaryFlags(flags);
            m_groupedView.SetItems(null, flags);
            flags = new InstancesSummaryFlags();
            InitInstancesSummaryFlags(flags);
            m_instancesView.SetItems(null, flags);
            // The flat view also needs the grouping mode, set here after its items are cleared.
            m_instancesView.GroupingMode = m_groupingMode;

            if (m_wasGrouped)
            {
                StartGrouping();
            }
            else
            {
                UpdateInstances(false);
            }

            StartIssuesLoading();
            UpdateErrorMessage();
        }

        /// <summary>
        /// With all=false, only the filter operation and the grouped memory-leak aggregation are
        /// cancelled; size, held, grouping and issue operations keep running. With all=true, every
        /// operation is cancelled. Nulling each field makes completion handlers that compare the
        /// sender with these fields ignore a late result.
        /// </summary>
        private void CancelOperations(bool all)
        {
            if (all)
            {
                CancelSizeWithChildren();
                CancelHeldInstances();
            }

            if (m_filterOp != null)
            {
                m_filterOp.Cancel();
                m_filterOp = null;
            }

            if (m_memLeakUngroupedItemsOp != null)
            {
                m_memLeakUngroupedItemsOp.Cancel();
                m_memLeakUngroupedItemsOp = null;
            }

            if (all)
            {
                if (m_groupingOp != null)
                {
                    m_groupingOp.Cancel();
                    m_groupingOp = null;
                }

                if (m_issuesOp != null)
                {
                    m_issuesOp.Cancel();
                    m_issuesOp = null;
                }
            }
        }

        /// <summary>
        /// Flags for the grouped view's columns. Age needs both age data and the ShowAge setting.
        /// Disposed needs a disposable type info and disposed data; otherwise it keeps its default.
        /// </summary>
        private void InitGroupedSummaryFlags(InstancesSummaryFlags flags)
        {
            flags.HasNewRemoved = base.HasNewRemoved;
            flags.IsEmptyComparison = this.SnapshotComparison.IsEmpty;
            flags.HasAge = base.HasAgeInfo && ShowAge;
            if (m_typeInfo != null && m_typeInfo.IsDisposable && base.HasDisposedInfo)
            {
                flags.HasDisposed = true;
            }
        }

        /// <summary>
        /// Flags for the per-instance list. The disposed and root-kind columns depend on a single
        /// managed type, so they stay off for multi-type filters. Root kind is shown for the GC
        /// handle pseudo type. FilterWorker also calls this on its worker to extend the filter's
        /// own flags.
        /// </summary>
        private void InitInstancesSummaryFlags(InstancesSummaryFlags flags)
        {
            flags.HasNewRemoved = base.HasNewRemoved;
            flags.HasAge = base.HasAgeInfo && ShowAge;
            if (m_managedType != null)
            {
                if (m_managedType.IsDisposable && base.HasDisposedInfo)
                {
                    flags.HasDisposed = true;
                }

                if (m_managedType.IsGCHandlePseudoType)
                {
                    flags.HasRootKind = true;
                }
            }
        }

        /// <summary>
        /// Grouped mode produces one InstanceGroup per grouped item, carrying that item. Flat mode
        /// produces a single group with no item, holding all ids and the current retrieval state.
        /// </summary>
        private InstanceGroup[] GetInstanceGroups()
        {
            if (GroupedView)
            {
                GroupedInstancesItem[] groupedItems = m_groupedView.GetGroupedItems();
                return Array.ConvertAll<GroupedInstancesItem, InstanceGroup>(groupedItems, CreateInstanceGroup);
            }

            // The flat group reuses instanceIds directly, so filtering in flat mode starts from
            // the full id set of the comparison.
            return new InstanceGroup[] { new InstanceGroup(null, instanceIds, m_retrievedInstances) };
        }

        /// <summary>
        /// Returns the lists that back the rows on screen, so sizes and issue levels can be patched
        /// in place without rebuilding entries.
        /// </summary>
        private InstanceList<InstanceEntry>[] GetInstanceLists()
        {
            if (GroupedView)
            {
                GroupedInstancesItem[] groupedItems = m_groupedView.GetGroupedItems();
                return Array.ConvertAll<GroupedInstancesItem, InstanceList<InstanceEntry>>(groupedItems, GetItemInstances);
            }

            return new InstanceList<InstanceEntry>[] { m_instancesView.Instances };
        }

        private IInstanceSelectionView ActiveView
        {
            get
            {
                if (!GroupedView)
                {
                    return m_instancesView;
                }

                return m_groupedView;
            }
        }

        /// <summary>
        /// Recomputes grouped summary flags from the items and then rebuilds the instance list, all
        /// within one update batch.
        /// </summary>
        private void PresentGroupedItems()
        {
            // While the handle is held, m_updateTracker reports IsUpdating, and
            // InstancesView_RefreshRequested ignores refresh requests raised during the batch.
            using (UpdateHandle updateHandle = m_updateTracker.BeginUpdate())
            {
                InstancesSummaryFlags flags = new InstancesSummaryFlags();
                InitGroupedSummaryFlags(flags);
                // HasAllArrayUsage starts true only when there are items, and any item without
                // array component counts sets it to false. HasAnyArrayUsage becomes true on any
                // item that has them. Example: items [array, non-array] give Any=true and
                // All=false; no items leave both false.
                if (m_groupedItems.Length > 0)
                {
                    flags.HasAllArrayUsage = true;
                }

                foreach (GroupedInstancesItem groupedItem in m_groupedItems)
                {
                    if (groupedItem.ArrayComponentsCount.HasValue)
                    {
                        flags.HasAnyArrayUsage = true;
                    }
                    else
                    {
                        flags.HasAllArrayUsage = false;
                    }

                    int? memLeakCount = groupedItem.MemoryLeakInstancesCount;
                    // A leak count that is null or zero does not set the flag; one group with a
                    // positive count is enough.
                    if (memLeakCount.HasValue && memLeakCount.Value > 0)
                    {
                        flags.HasMemLeak = true;
                    }
                }

                m_groupedView.SetItems(m_groupedItems, flags);
                UpdateInstances(false);
            }
        }

        /// <summary>
        /// Builds one display row per id, in id order. With null typeInfo no instance rows are
        /// created. A trailing placeholder row marks a truncated list (false) or an aborted
        /// retrieval (true); All and None add nothing. The method is static and takes everything as
        /// parameters, so FilterWorker can call it on its worker.
        /// </summary>
        private static List<InstanceEntry> CreateInstanceEntries(IList<TypeInstanceId> typeInstanceIds, RetrievedInstances retrievedInstances,
                                                                 ComparedTypeInfo typeInfo, ReferencesOption referencesOption,
                                                                 InstanceFieldsRetriever fieldsRetriever, ProfilerComparison comparison,
                                                                 AnalysisResult analysisResult, NameProvider nameProvider)
        {
            List<InstanceEntry> entries = new List<InstanceEntry>();
            if (typeInfo != null)
            {
                for (int index = 0; index < typeInstanceIds.Count; index++)
                {
                    TypeInstance instance = comparison.GetTypeInstance(typeInstanceIds[index]);
                    InstanceEntry entry = CreateInstanceEntry(instance, typeInfo, referencesOption, fieldsRetriever, comparison, nameProvider);
                    entries.Add(entry);
                }
            }

            if (retrievedInstances == RetrievedInstances.Truncated)
            {
                entries.Add(new InstanceEntry(false));
            }
            else if (retrievedInstances == RetrievedInstances.Aborted)
            {
                entries.Add(new InstanceEntry(true));
            }

            return entries;
        }

        /// <summary>
        /// Combines the referrers under the chosen references option with the identified root
        /// referrers. A value string is formatted only for primitive and value types, and reference
        /// types get null. Reachable and held sizes are whatever partial results exist now, so they
        /// may be null and get patched in later. Age is measured against the GC count of the
        /// instance's own runtime.
        /// </summary>
        private static InstanceEntry CreateInstanceEntry(TypeInstance instance, ComparedTypeInfo typeInfo, ReferencesOption referencesOption,
                                                         InstanceFieldsRetriever fieldsRetriever, ProfilerComparison comparison,
                                                         NameProvider nameProvider)
        {
            bool isNew = instance.IsNew;
            int referrersCount = instance.GetReferrersCount(referencesOption);
            referrersCount += instance.IdentifiedRootReferrersCount;
            AnalysisInfoLevel? issueLevel = fieldsRetriever.GetAnalysisIssue(instance.InstanceId);
            int gcCount = comparison.GetGcCount(instance.Runtime);
            ManagedType type = instance.ManagedType;
            string value = null;
            if (type.IsPrimitive || type.IsValueType)
            {
                value = fieldsRetriever.FormatValue(instance);
            }

            InstanceEntry entry = new InstanceEntry(nameProvider, isNew, instance.IsDisposed, instance.IsMemoryLeak, instance.InstanceId,
                                                    value, instance.ManagedType, referrersCount, instance.Size,
                                                    fieldsRetriever.GetReachableInstances(instance.InstanceId),
                                                    fieldsRetriever.GetHeldInstances(instance.InstanceId),
                                                    instance.GetAge(gcCount), issueLevel, instance.InstanceAddress);
            // Arrays get their array usage. GC handle pseudo-instances get a root-kind filter
            // built from the handle's root flags, with RootFlags.Unknown when no root referrer is
            // found.
            if (type.IsArray)
            {
                entry.m_arrayUsage = instance.GetArrayUsage();
            }
            else if (type.IsGCHandlePseudoType)
            {
                GCHandleRootReferrer rootReferrer = comparison.GetRootFromGCHandle(instance.InstanceId);
                RootFlags rootFlags;
                if (rootReferrer != null)
                {
                    rootFlags = ((RootReferrer)rootReferrer).RootFlags;
                }
                else
                {
                    rootFlags = RootFlags.Unknown;
                }

                entry.m_rootKind = new RootKindFilter(rootFlags);
            }

            return entry;
        }

        /// <summary>
        /// Returns the highest issue level found for the instance by the enum's ordering. It
        /// returns null when the dictionary is null, has no entry for the id, or the entry is
        /// empty. Example: issues at levels Low and High (High ordered above Low) return High.
        /// </summary>
        private static AnalysisInfoLevel? GetHighestIssueLevel(TypeInstanceId instanceId, IDictionary<TypeInstanceId, ValueList<FoundAnalysisIssue>> instanceIssues)
        {
            AnalysisInfoLevel? highestLevel = null;
            ValueList<FoundAnalysisIssue> issues;
            if (instanceIssues != null && instanceIssues.TryGetValue(instanceId, out issues))
            {
                foreach (FoundAnalysisIssue issue in issues)
                {
                    if (!highestLevel.HasValue || highestLevel.Value < issue.Level)
                    {
                        highestLevel = issue.Level;
                    }
                }
            }

            return highestLevel;
        }

        /// <summary>
        /// Info text appears only in flat view, only with type info, and only when the list is not
        /// fully retrieved or an error is stored. The truncation sentence and the error are joined
        /// by a newline. In every other case the text is cleared.
        /// </summary>
        private void UpdateErrorMessage()
        {
            if (!GroupedView)
            {
                if (m_retrievedInstances != RetrievedInstances.All || errMsg != null)
                {
                    if (m_typeInfo != null)
                    {
                        StringBuilder message = new StringBuilder();
                        if (m_retrievedInstances != RetrievedInstances.All)
                        {
                            // N0 groups digits by Localization.Culture. Example: MaxInstances 2000
                            // and a total of 15000 read as "Only the top 2,000 of 15,000 instances
                            // are included" in a culture using commas.
                            message.AppendFormat(Localization.Culture, "Instance list is truncated. Only the top {0:N0} of {1:N0} instances are included.", MaxInstances, this.TotalInstancesCount);
                        }

                        if (errMsg != null)
                        {
                            if (message.Length > 0)
                            {
                                message.Append(Environment.NewLine);
                            }

                            message.Append(errMsg);
                        }

                        m_instancesView.InfoText = message.ToString();
                        return;
                    }
                }
            }

            m_instancesView.InfoText = null;
        }

        /// <summary>
        /// A new snapshot invalidates the analysis results, so the issue caches are dropped and
        /// issue loading restarts. Size caches are not touched here.
        /// </summary>
        protected internal override void OnSnapshotChanged()
        {
            base.OnSnapshotChanged();
            m_instanceIssueLevels = null;
            m_typeIssues = null;
            StartIssuesLoading();
        }

        /// <summary>
        /// The calculation runs only while the active view's reachable column is visible, and
        /// hiding the column cancels it. It starts at most once per comparison: not when already
        /// completed, not while running, and not without ids. Progress and completion are routed to
        /// this presenter, and m_progressCaller reports progress.
        /// </summary>
        private void UpdateSizeWithChildren()
        {
            if (ActiveView.ReachableColumnVisible)
            {
                if (!completeSizeWithChildren && sizeWithChildrenOp == null && instanceIds != null)
                {
                    // includeAll marks that the running operation covers the whole instanceIds
                    // set. The completion handler reads it to decide whether another pass is
                    // needed.
                    includeAll = true;
                    lastPendingCallback = TickCount.Now;
                    sizeWithChildrenOp =
                        base.Comparison.CalculateSizeWithChildrenAsync(instanceIds, sizes, null, null);
                    m_progressCaller.SetOperation(sizeWithChildrenOp);
                    // Subscriptions are made on the operation object itself, so replacing
                    // sizeWithChildrenOp leaves the old operation's events pointing here. The
                    // sender checks in the handlers then filter them out.
                    sizeWithChildrenOp.ProgressChanged += SizeWithChildrenOp_ProgressChanged;
                    sizeWithChildrenOp.Completed += this.CalculateSizeWithChildrenCompleted;
                }
            }
            else
            {
                CancelSizeWithChildren();
            }

            UpdateProgressView();
        }

        /// <summary>
        /// Returns whether an operation was running. The field is cleared so its pending events are
        /// ignored.
        /// </summary>
        private bool CancelSizeWithChildren()
        {
            if (sizeWithChildrenOp != null)
            {
                // Uses the same lock that readers of sizes take in PresentPartialSizeWithChildren,
                // GetUngroupedItemValues and InstanceFieldsRetriever.GetReachableInstances.
                lock (sizes)
                {
                    sizeWithChildrenOp.Cancel();
                }

                sizeWithChildrenOp = null;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The size-with-children message takes priority over the held message. With neither
        /// operation running, no text is set here.
        /// </summary>
        private void UpdateProgressView()
        {
            if (sizeWithChildrenOp != null)
            {
                if (!includeAll)
                {
                    m_instancesView.ProgressText = "Investigating reachable instances for included instances...";
                }
                else
                {
                    m_instancesView.ProgressText = "Investigating reachable instances for all instances...";
                }
            }
            else if (heldInstancesOp != null)
            {
                m_instancesView.ProgressText = "Investigating held instances...";
            }
        }

        /// <summary>
        /// Progress events from replaced operations, or without a pending result, are ignored.
        /// Partial results are shown at most once per WaitForProgressUpdated (100 ms). Example:
        /// events at 40, 90 and 130 ms after the last presentation trigger only at 130.
        /// </summary>
        private void SizeWithChildrenOp_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
        {
            if (sizeWithChildrenOp == sender && sizeWithChildrenOp.HasPendingResult)
            {
                TickCount now = TickCount.Now;
                if (now - lastPendingCallback >= WaitForProgressUpdated)
                {
                    PresentPartialSizeWithChildren();
                    // The timestamp is taken after presenting, so the next interval is measured
                    // from the end of the presentation work.
                    lastPendingCallback = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Completions from replaced operations are ignored. With a result, a partial pass
        /// (includeAll false) presents its values. Then, if the included ids were not the whole
        /// set, a full pass starts; otherwise the calculation is finished. A full pass finishes and
        /// rebuilds the list with refresh. A failure stores an error message, and a cancellation
        /// only updates the progress text.
        /// </summary>
        private void CalculateSizeWithChildrenCompleted(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (sender == sizeWithChildrenOp)
            {
                sizeWithChildrenOp = null;
                if (e.HasResult)
                {
                    bool completed = !includeAll;
                    errMsg = null;
                    if (completed)
                    {
                        PresentPartialSizeWithChildren();
                        // Reference comparison: the included-ids collection being the same object
                        // as instanceIds means the partial pass already covered every instance.
                        if ((object)m_includedInstanceIds != (object)instanceIds)
                        {
                            includeAll = true;
                            lastPendingCallback = TickCount.Now;
                            sizeWithChildrenOp =
                                base.Comparison.CalculateSizeWithChildrenAsync(instanceIds, sizes, null, null);
                            m_progressCaller.SetOperation(sizeWithChildrenOp);
                            sizeWithChildrenOp.ProgressChanged += SizeWithChildrenOp_ProgressChanged;
                            sizeWithChildrenOp.Completed += this.CalculateSizeWithChildrenCompleted;
                        }
                        else
                        {
                            DoSizeWithChildrenCompleted();
                        }
                    }
                    else
                    {
                        DoSizeWithChildrenCompleted();
                        UpdateInstances(true);
                    }
                }
                else if (e.Error != null)
                {
                    // Running out of memory gets its own message; any other error gets the general
                    // one.
                    if (e.Error is OutOfMemoryException)
                    {
                        errMsg = "ERROR! Not enough memory to calculate \"Size (with children)\"";
                    }
                    else
                    {
                        errMsg = "ERROR! Failed to calculate \"Size (with children)\"";
                    }
                    UpdateErrorMessage();
                }

                UpdateProgressView();
            }
        }

        /// <summary>
        /// Marks the calculation as done, so UpdateSizeWithChildren does not start it again for
        /// this comparison.
        /// </summary>
        private void DoSizeWithChildrenCompleted()
        {
            completeSizeWithChildren = true;
            // Fewer sizes than ids means some instances got no value. Example: 500 ids and 498
            // sizes report the failure. An existing error message is kept instead of being
            // replaced.
            if (sizes.Count < instanceIds.Count)
            {
                if (errMsg == null)
                {
                    errMsg = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
                    UpdateErrorMessage();
                }
            }
        }

        /// <summary>
        /// When the view is sorted by reachable size, row order may change, so the list is fully
        /// rebuilt. Otherwise each row's ReachableInstances is patched in place, and bindings are
        /// reset only for lists that changed. Grouped view also refreshes the per-group maxima.
        /// </summary>
        private void PresentPartialSizeWithChildren()
        {
            if (sizes != null)
            {
                // This flag lets AutoRefreshGroupedMemLeakCounts requeue groups that still lack
                // reachable maxima.
                presentedPartialSizeWithChildren = true;
                if (ActiveView.SortedByReachable)
                {
                    UpdateInstances(true);
                }
                else
                {
                    InstanceList<InstanceEntry>[] instanceLists = GetInstanceLists();
                    foreach (InstanceList<InstanceEntry> instanceList in instanceLists)
                    {
                        bool anyChanges = false;
                        foreach (InstanceEntry instInfo in instanceList)
                        {
                            // The lock is taken per entry, keeping each hold short while the
                            // background operation may be adding entries.
                            lock (sizes)
                            {
                                ExtendedSize size;
                                if (sizes.TryGetValue(instInfo.InstanceId, out size))
                                {
                                    if (instInfo.ReachableInstances != size)
                                    {
                                        instInfo.ReachableInstances = size;
                                        anyChanges = true;
                                    }
                                }
                            }
                        }

                        if (anyChanges)
                        {
                            instanceList.ResetBindings();
                        }
                    }
                }

                if (GroupedView)
                {
                    AutoRefreshGroupedMemLeakCounts();
                }
            }
        }

        /// <summary>
        /// Mirrors UpdateSizeWithChildren for held bytes, but also requires type info. It starts at
        /// most once per comparison and is cancelled when the held column is hidden.
        /// </summary>
        private void UpdateHeldBytes()
        {
            if (ActiveView.HeldColumnVisible)
            {
                if (!isHeldInstancesCompleted && heldInstancesOp == null && instanceIds != null && m_typeInfo != null)
                {
                    lastHeldInstancesCallbackTime = TickCount.Now;
                    heldInstancesOp = base.Comparison.CalculateHeldBytesAsync(instanceIds, null, null);
                    m_progressCaller.SetOperation(heldInstancesOp);
                    heldInstancesOp.ProgressChanged += new ProfilerProgressChangedEventHandler(HeldInstancesOp_ProgressChanged);
                    heldInstancesOp.Completed += HeldInstancesOpCompleted;
                }
            }
            else
            {
                CancelHeldInstances();
            }

            UpdateProgressView();
        }

        /// <summary>
        /// Writes to the comparison's held-instance cache are suspended around the cancel. The
        /// finally block resumes them even if Cancel throws. The return value says whether an
        /// operation was running.
        /// </summary>
        private bool CancelHeldInstances()
        {
            if (heldInstancesOp != null)
            {
                base.Comparison.HeldInstances.SuspendWrite();
                try
                {
                    heldInstancesOp.Cancel();
                }
                finally
                {
                    base.Comparison.HeldInstances.ResumeWrite();
                }
                heldInstancesOp = null;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A successful completion marks held bytes complete, so they are not recalculated, and
        /// presents the final values. A failed or cancelled operation clears the field without
        /// storing an error. The progress text is refreshed for any sender.
        /// </summary>
        private void HeldInstancesOpCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == heldInstancesOp)
            {
                heldInstancesOp = null;
                if (e.HasResult)
                {
                    isHeldInstancesCompleted = true;
                    PresentPartialHeldBytes();
                }
            }

            UpdateProgressView();
        }

        /// <summary>
        /// Uses the same throttling as SizeWithChildrenOp_ProgressChanged, with its own timestamp.
        /// </summary>
        private void HeldInstancesOp_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
        {
            if (sender == heldInstancesOp && heldInstancesOp.HasPendingResult)
            {
                TickCount now = TickCount.Now;
                if (now - lastHeldInstancesCallbackTime >= WaitForProgressUpdated)
                {
                    PresentPartialHeldBytes();
                    lastHeldInstancesCallbackTime = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Same procedure as PresentPartialSizeWithChildren, but the values come from the
        /// comparison's HeldInstances cache and each read locks that cache.
        /// </summary>
        private void PresentPartialHeldBytes()
        {
            CachedCountDictionary heldInstances = base.Comparison.HeldInstances;
            if (heldInstances != null)
            {
                presentedPartialHeldBytes = true;
                if (ActiveView.SortedByHeld)
                {
                    UpdateInstances(true);
                }
                else
                {
                    InstanceList<InstanceEntry>[] instanceLists = GetInstanceLists();
                    foreach (InstanceList<InstanceEntry> instanceList in instanceLists)
                    {
                        bool anyChanges = false;
                        foreach (InstanceEntry instInfo in instanceList)
                        {
                            lock (heldInstances)
                            {
                                ExtendedSize size;
                                if (heldInstances.TryGetValue(instInfo.InstanceId, out size))
                                {
                                    if (instInfo.HeldInstances != size)
                                    {
                                        instInfo.HeldInstances = size;
                                        anyChanges = true;
                                    }
                                }
                            }
                        }

                        if (anyChanges)
                        {
                            instanceList.ResetBindings();
                        }
                    }
                }

                if (GroupedView)
                {
                    AutoRefreshGroupedMemLeakCounts();
                }
            }
        }

        private void AutoRefreshGroupedMemLeakCounts()
        {
            // A kind of value is worth aggregating only when its column is visible in the grouped
            // view and partial values have been presented since the last aggregation.
            bool continueWithReachable = m_groupedView.ReachableColumnVisible && presentedPartialSizeWithChildren;
            bool continueWithHeldBytes = ((IInstanceSelectionView)m_groupedView).HeldColumnVisible && presentedPartialHeldBytes;

            List<GroupedInstancesItem> itemsToUpdate = new List<GroupedInstancesItem>();
            foreach (GroupedInstancesItem groupedItem in m_groupedView.GroupedItems)
            {
                // Trace: with held values pending and MaxHeldBytesCount null, the group is queued.
                // With held satisfied but reachable pending and MaxReachableInstancesCount null,
                // it is queued. With both satisfied, it is skipped.
                if (!continueWithHeldBytes || groupedItem.MaxHeldBytesCount != null)
                {
                    if (!continueWithReachable || groupedItem.MaxReachableInstancesCount != null)
                    {
                        continue;
                    }
                }

                itemsToUpdate.Add(groupedItem);
            }

            if (itemsToUpdate.Count > 0)
            {
                // Only the newest aggregation is kept in the field, so a previous one is cancelled
                // before replacement.
                if (this.m_memLeakUngroupedItemsOp != null)
                {
                    this.m_memLeakUngroupedItemsOp.Cancel();
                }

                // The first delegate runs on the worker and collects results for groups that have
                // at least one complete kind of value. The second delegate applies them.
                this.m_memLeakUngroupedItemsOp = base.Comparison.ExecuteAsync<List<GroupSizeResult>>(new OperationInfo("Updating grouped items"),
                    delegate(AsyncWorkerBase operation)
                    {
                        List<GroupSizeResult> values = new List<GroupSizeResult>();
                        foreach (GroupedInstancesItem groupedItem in itemsToUpdate)
                        {
                            GroupSizeResult itemValues = GetUngroupedItemValues(groupedItem, operation);
                            if (itemValues != null)
                            {
                                values.Add(itemValues);
                            }
                        }

                        return values;
                    },
                    delegate(AsyncOp<List<GroupSizeResult>> op)
                    {
                        if (op.HasResult)
                        {
                            // The field is cleared only on a result; after that the new values are
                            // assigned through AssignHeld and AssignReachable, which report
                            // whether anything changed.
                            this.m_memLeakUngroupedItemsOp = null;

                            bool anyChanges = false;
                            foreach (GroupSizeResult ungrouped in op.Result)
                            {
                                GroupedInstancesItem groupedItem = ungrouped.GroupedItem;
                                if (ungrouped.HeldBytesCount.HasValue && groupedItem.AssignHeld(ungrouped.HeldBytesCount.Value))
                                {
                                    anyChanges = true;
                                }

                                if (ungrouped.ReachableCount.HasValue && groupedItem.AssignReachable(ungrouped.ReachableCount.Value))
                                {
                                    anyChanges = true;
                                }
                            }

                            // The presented flags are reset so that a later aggregation is
                            // triggered only by values presented after this one.
                            presentedPartialHeldBytes = false;
                            presentedPartialSizeWithChildren = false;
                            if (anyChanges)
                            {
                                m_groupedView.GroupedItems.ResetBindings();
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// For one group, takes the maximum instance count and the maximum byte count separately
        /// across its instances, for held and for reachable values. One instance without a held
        /// value makes the held result null, and the same holds for reachable. The loop stops once
        /// both are missing. Example: held sizes (3 instances, 100 B) and (1, 400 B) give (3, 400),
        /// so the pair need not come from one instance. An empty group yields (0, 0) for both.
        /// </summary>
        private GroupSizeResult GetUngroupedItemValues(GroupedInstancesItem groupedItem, AsyncWorkerBase operation)
        {
            int maxHeldInstances = 0;
            long maxHeldBytes = 0;
            bool anyHeldValues = true;

            int maxReachableInstances = 0;
            long maxReachableBytes = 0;
            bool anyReachableValues = true;

            CachedCountDictionary heldInstances = base.Comparison.HeldInstances;
            foreach (TypeInstanceId itemInstanceId in groupedItem.InstanceIds)
            {
                // Checked once per instance, so cancellation of large groups is noticed between
                // lookups.
                operation.CheckCancelled();

                if (anyHeldValues)
                {
                    ExtendedSize hSize;
                    lock (heldInstances)
                    {
                        if (heldInstances.TryGetValue(itemInstanceId, out hSize))
                        {
                            maxHeldInstances = Math.Max(hSize.InstancesCount, maxHeldInstances);
                            maxHeldBytes = Math.Max(hSize.BytesCount, maxHeldBytes);
                        }
                        else
                        {
                            anyHeldValues = false;
                        }
                    }
                }

                if (anyReachableValues)
                {
                    ExtendedSize rSize;
                    lock (this.sizes)
                    {
                        if (this.sizes.TryGetValue(itemInstanceId, out rSize))
                        {
                            maxReachableInstances = Math.Max(rSize.InstancesCount, maxReachableInstances);
                            maxReachableBytes = Math.Max(rSize.BytesCount, maxReachableBytes);
                        }
                        else
                        {
                            anyReachableValues = false;
                        }
                    }
                }

                if (!anyHeldValues && !anyReachableValues)
                {
                    break;
                }
            }

            // Returns null when neither kind of value is complete, and the caller then skips the
            // group.
            if (anyHeldValues || anyReachableValues)
            {
                GroupSizeResult result = new GroupSizeResult();
                result.GroupedItem = groupedItem;
                result.HeldBytesCount = anyHeldValues ? new Nullable<ExtendedSize>(
                    new ExtendedSize(maxHeldInstances, maxHeldBytes)) : null;
                result.ReachableCount = anyReachableValues ? new Nullable<ExtendedSize>(
                    new ExtendedSize(maxReachableInstances, maxReachableBytes)) : null;

                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Applies only to grouped view. Each group gets its type's issues, or null when issues are
        /// not loaded or its type has none. Bindings are reset once inside an update batch.
        /// </summary>
        private void PresentTypeIssues()
        {
            if (GroupedView)
            {
                using (UpdateHandle updateHandle = m_updateTracker.BeginUpdate())
                {
                    foreach (GroupedInstancesItem groupedItem in m_groupedView.GroupedItems)
                    {
                        FoundAnalysisIssue[] issues = null;
                        if (m_typeIssues != null)
                        {
                            m_typeIssues.TryGetValue(groupedItem.Type, out issues);
                        }

                        groupedItem.AssignAnalysisIssues(issues);
                    }

                    m_groupedView.GroupedItems.ResetBindings();
                }
            }
        }

        /// <summary>
        /// Sets each row's issue level from m_instanceIssueLevels and clears it for ids without an
        /// entry. The dictionary must be non-null here, since it is read directly.
        /// </summary>
        private void PresentInstanceIssues()
        {
            using (UpdateHandle updateHandle = m_updateTracker.BeginUpdate())
            {
                foreach (InstanceList<InstanceEntry> instanceList in GetInstanceLists())
                {
                    foreach (InstanceEntry entry in instanceList)
                    {
                        AnalysisInfoLevel issueLevel;
                        if (m_instanceIssueLevels.TryGetValue(entry.InstanceId, out issueLevel))
                        {
                            entry.SetAnalysisIssue(issueLevel);
                        }
                        else
                        {
                            entry.SetAnalysisIssue(null);
                        }
                    }

                    instanceList.ResetBindings();
                }
            }
        }

        /// <summary>
        /// Refresh requests raised during a batch update are dropped, because the batch itself
        /// rebuilds the list.
        /// </summary>
        private void InstancesView_RefreshRequested(object sender, EventArgs e)
        {
            if (!m_updateTracker.IsUpdating)
            {
                UpdateInstances(true);
            }
        }

        /// <summary>
        /// The same handler is attached to both views' selection events, so a selection change in
        /// either view raises Changed.
        /// </summary>
        private void View_SelectionChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Showing or hiding a column may start or cancel the held and size calculations. The size
        /// update runs last, so its progress text is the final one set.
        /// </summary>
        private void InstancesView_ColumnsChanged(object sender, EventArgs e)
        {
            UpdateHeldBytes();
            UpdateSizeWithChildren();
        }

        public override IReferenceSnapshot CreateState()
        {
            return base.CreateState();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Background work is cancelled on dispose so its completion handlers do not reach
            // the view afterwards.
            CancelOperations(true);
            // A newly constructed delegate removes the earlier subscription because delegates with
            // the same target and method compare equal.
            m_instancesView.RefreshRequested -= new EventHandler(InstancesView_RefreshRequested);
            ((IInstanceSelectionView)m_instancesView).SelectionChanged -= new EventHandler(View_SelectionChanged);
            m_instancesView.ColumnsChanged -= new EventHandler(this.InstancesView_ColumnsChanged);
            m_groupedView.SelectedGroupsChanged -= new EventHandler(this.GroupedView_SelectionChanged);
            ((IInstanceSelectionView)m_groupedView).SelectionChanged -= new EventHandler(View_SelectionChanged);
            ((IObservableSettings)m_filter).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(GridSettings_PropertyChanged);
        }

        private void UpdateStandardSelectInstanceCommand(object sender, UpdateUICommandEventArgs e)
        {
            UpdateSingleInstanceCommand(e);
        }

        /// <summary>
        /// Applies only to filter-based type info: the command is labelled "Show Type details" and
        /// enabled for exactly one selected instance. For plain type info it is hidden.
        /// </summary>
        private void UpdateSelectFilterGridCommand(object sender, UpdateUICommandEventArgs e)
        {
            if (m_typeInfo is ComparedFilterInfo)
            {
                InstanceEntry[] selInst = GetSelectedInstances();
                e.CommandUpdater.Enabled = selInst.Length == 1;
                e.CommandUpdater.Text = "Show Type details";
            }
            else
            {
                e.CommandUpdater.Visible = false;
            }

            e.Handled = true;
        }

        private static TypeInstanceId InstanceEntryToInstanceIdConverter(InstanceEntry entry)
        {
            return entry.InstanceId;
        }

        /// <summary>
        /// Completions of superseded grouping operations are ignored. With a result, the items are
        /// stored first. Then the size and held calculations start, the items are shown and the
        /// instance list rebuilt, and the type issues are applied to the newly shown items.
        /// </summary>
        private void GroupingCompleted(AsyncOp<GroupedInstancesItem[]> op)
        {
            if (m_groupingOp == op)
            {
                m_groupingOp = null;
                if (op.HasResult)
                {
                    m_groupedItems = op.Result;
                    UpdateSizeWithChildren();
                    UpdateHeldBytes();
                    PresentGroupedItems();
                    PresentTypeIssues();
                }
            }
        }

        /// <summary>
        /// Each group carries its own id list and retrieval state into the filter request.
        /// </summary>
        private static InstanceGroup CreateInstanceGroup(GroupedInstancesItem groupedItem)
        {
            return new InstanceGroup(groupedItem, groupedItem.InstanceIds, groupedItem.RetrievedInstances);
        }

        private static InstanceList<InstanceEntry> GetItemInstances(GroupedInstancesItem groupedItem)
        {
            return groupedItem.Instances;
        }

        /// <summary>
        /// Sets the 100 ms interval shared by both progress handlers for throttling partial
        /// presentations.
        /// </summary>
        static TypeInstancesPresenter()
        {
            s_logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter");
            WaitForProgressUpdated = TimeSpan.FromMilliseconds(100d);
        }

        #region Inner classes

        /// <summary>
        /// Moves one group's aggregated maxima from the worker to the completion delegate. A null
        /// field means not every instance had that kind of value.
        /// </summary>
        private sealed class GroupSizeResult
        {
            public GroupedInstancesItem GroupedItem;
            public Nullable<ExtendedSize> HeldBytesCount;
            public Nullable<ExtendedSize> ReachableCount;
        }

        /// <summary>
        /// Dynamic fields retriever used to create the string used when filtering the values.
        /// </summary>
        private sealed class InstanceFieldsRetriever : IDynamicInstanceFieldsRetriever
        {
            /// <summary>
            /// The dictionaries are held by reference, so lookups see values added after
            /// construction. Reachable lookups lock their dictionary; held lookups only check for a
            /// null cache.
            /// </summary>
            private readonly ProfilerComparison m_comparison;
            private readonly NameProvider m_nameProvider;
            private readonly IDictionary<TypeInstanceId, ExtendedSize> m_reachableInstances;
            private readonly CachedCountDictionary m_heldInstances;
            private readonly IDictionary<TypeInstanceId, AnalysisInfoLevel> m_instanceIssues;

            internal InstanceFieldsRetriever(ProfilerComparison comparison, NameProvider nameProvider,
                 IDictionary<TypeInstanceId, ExtendedSize> reachableInstances,
                 CachedCountDictionary heldInstances, IDictionary<TypeInstanceId, AnalysisInfoLevel> instanceIssues, bool liveInstances)
            {
                this.m_comparison = comparison;
                this.m_reachableInstances = reachableInstances;
                this.m_heldInstances = heldInstances;
                this.m_instanceIssues = instanceIssues;
                this.m_nameProvider = nameProvider;
            }

            /// <summary>
            /// Returns null for ids without a computed value, so rows can tell "not computed" apart
            /// from a zero size.
            /// </summary>
            public ExtendedSize? GetReachableInstances(TypeInstanceId id)
            {
                ExtendedSize size;
                lock (this.m_reachableInstances)
                {
                    if (m_reachableInstances.TryGetValue(id, out size))
                    {
                        return size;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            public ExtendedSize? GetHeldInstances(TypeInstanceId id)
            {
                ExtendedSize size;
                if (m_heldInstances != null && m_heldInstances.TryGetValue(id, out size))
                {
                    return size;
                }
                else
                {
                    return null;
                }
            }

            public AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId id)
            {
                AnalysisInfoLevel issue;
                if (m_instanceIssues != null && m_instanceIssues.TryGetValue(id, out issue))
                {
                    return issue;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Returns the cached string when present. Otherwise it resolves the type through the
            /// accessor and formats only primitive and value types, which FormatValue then caches.
            /// Reference types return null without caching.
            /// </summary>
            public string GetValueString(TypeInstanceId id)
            {
                string value;
                if(this.m_valueCache.TryGetValue(id, out value))
                {
                    return value;
                }
                else
                {
                    TypeInstanceAccessor accessor = this.m_comparison.GetTypeInstanceAccessor(id);
                    ManagedType type = this.m_comparison.PrimarySession.GetManagedType(accessor.TypeId);
                    if (type.IsPrimitive || type.IsValueType)
                    {
                        TypeInstance instance = this.m_comparison.GetTypeInstance(id);
                        return this.FormatValue(instance);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// A null instance returns null. For primitive and value types the compact formatted
            /// value is cached per id, so a second call for the same id returns the cached string.
            /// The type string produced alongside it is discarded.
            /// </summary>
            internal String FormatValue(TypeInstance instance)
            {
                if(instance != null)
                {
                    String value;
                    if (this.m_valueCache.TryGetValue(instance.InstanceId, out value))
                    {
                        return value;
                    }

                    ManagedType type = instance.ManagedType;
                    if (type.IsPrimitive || type.IsValueType)
                    {
                        String valueStr;
                        String typeStr;
                        CriteriaOptions options = new CriteriaOptions();
                        options.CompactFormat = true;
                        InstanceFormatter.FormatInstance(this.m_comparison, m_nameProvider, instance, options, out valueStr, out typeStr);
                        // Reached only after a cache miss for this id, so the key is new to this
                        // retriever's cache.
                        this.m_valueCache.Add(instance.InstanceId, valueStr);
                        return valueStr;
                    }
                }

                return null;
            }

            /// <summary>
            /// ApplyFilters creates a new retriever, and so a new cache, on each run.
            /// </summary>
            private Dictionary<TypeInstanceId, String> m_valueCache = new Dictionary<TypeInstanceId,string>();
        }

        private sealed class CallStackMatcher
        {
            /// <summary>
            /// The stored stack, session, invalid count and test level are passed unchanged to the
            /// session's call stack comparison.
            /// </summary>
            int m_invalidCount;
            CallStack m_callStack;
            FunctionVisibilityLevel m_testLevel;
            ProfilerSession m_profilerSession;

            internal CallStackMatcher(ProfilerSession profilerSession, CallStack callStack, int invalidCount, FunctionVisibilityLevel testLevel)
            {
                this.m_profilerSession = profilerSession;
                this.m_callStack = callStack;
                this.m_testLevel = testLevel;
                this.m_invalidCount = invalidCount;
            }

            /// <summary>
            /// An instance matches when both it and the matcher have a call stack and the session
            /// reports the two stacks as equal. A missing stack on either side never matches.
            /// </summary>
            internal bool Matches(TypeInstance instance)
            {
                CallStack testCallStack = instance.CallStack;
                return (testCallStack != null &&
                        m_callStack != null &&
                        m_profilerSession.CallStacksEquals(m_callStack, testCallStack, m_invalidCount, m_testLevel));
            }
        }

        private sealed class RootPathFilter
        {
            TypeRootPathInfo m_pathInfo;

            internal RootPathFilter(TypeRootPathInfo pathInfo)
            {
                this.m_pathInfo = pathInfo;
            }

            /// <summary>
            /// A null path excludes every candidate.
            /// </summary>
            internal bool ContainsInstance(TypeInstance candidate)
            {
                return (m_pathInfo != null &&
                        this.m_pathInfo.Contains(candidate.InstanceId));
            }
        }

        private sealed class InstanceIdFilter
        {
            ICollection<TypeInstanceId> allowedInstances;

            internal InstanceIdFilter(ICollection<TypeInstanceId> instances)
            {
                this.allowedInstances = instances;
            }

            /// <summary>
            /// A null collection excludes every candidate. Otherwise membership uses the
            /// collection's own Contains.
            /// </summary>
            internal bool IsIncluded(TypeInstanceId candidate)
            {
                if (allowedInstances == null)
                {
                    return false;
                }
                else
                {
                    return allowedInstances.Contains(candidate);
                }
            }
        }

        private sealed partial class ShowDetailsCommandHandler
        {
            /// <summary>
            /// Enabled when the view has any selected instance. With no selected instances, a
            /// grouped view enables the command and labels it "Show details" when exactly one group
            /// is selected. Other cases set no state before marking the update handled.
            /// </summary>
            public void UpdateShowDetails(object sender, UpdateUICommandEventArgs cmdInfo)
            {
                InstanceEntry[] selInst = View.GetSelectedInstances();
                if (selInst.Length > 0)
                {
                    cmdInfo.CommandUpdater.Enabled = true;
                }
                else
                {
                    GroupedInstancesView groupedView = View as GroupedInstancesView;
                    if (groupedView != null)
                    {
                        GroupedInstancesItem[] selGroupedInst = groupedView.GetSelectedGroups();
                        if (selGroupedInst.Length == 1)
                        {
                            cmdInfo.CommandUpdater.Text = "Show details";
                            cmdInfo.CommandUpdater.Enabled = true;
                        }
                    }
                }

                cmdInfo.Handled = true;
            }
        }

        private sealed partial class FunctionFilter
        {
        }

        private sealed partial class AnalysisIssueLoader
        {
            /// <summary>
            /// Fills only whichever of IssueLevels and TypeIssues is still null, so values already
            /// present are kept. A single type uses the per-type queries and a one-entry type
            /// dictionary; otherwise the filter queries are used.
            /// </summary>
            public void LoadIssueLevels(AsyncWorkerBase worker)
            {
                worker.CheckCancelled();
                if (this.SingleType != null)
                {
                    if (IssueLevels == null)
                    {
                        IssueLevels = AnalysisResult.GetTypeInstanceIssueLevels(this.SingleType);
                    }

                    if (TypeIssues == null)
                    {
                        TypeIssues = new Dictionary<ManagedType, FoundAnalysisIssue[]>();
                        TypeIssues.Add(this.SingleType, AnalysisResult.GetTypeIssues(this.SingleType));
                    }
                }
                else
                {
                    if (IssueLevels == null)
                    {
                        IssueLevels = AnalysisResult.GetFilterInstanceIssueLevels(FilterInfo.Filter);
                    }

                    if (TypeIssues == null)
                    {
                        TypeIssues = AnalysisResult.GetFilterTypeIssues(FilterInfo.Filter);
                    }
                }
            }

            /// <summary>
            /// Results apply only if this is still the presenter's current issues operation. Type
            /// issues are presented first. The instance list is rebuilt only if some instance has
            /// an issue, inside an update batch so refresh requests raised meanwhile are dropped.
            /// </summary>
            public void OnIssuesLoaded(AsyncOp op)
            {
                if ((object)Presenter.m_issuesOp == (object)op)
                {
                    Presenter.m_issuesOp = null;
                    if (op.HasResult)
                    {
                        Presenter.m_instanceIssueLevels = IssueLevels;
                        Presenter.m_typeIssues = TypeIssues;
                        Presenter.PresentTypeIssues();
                        if (Presenter.m_instanceIssueLevels.Count > 0)
                        {
                            using (UpdateHandle updateHandle = Presenter.m_updateTracker.BeginUpdate())
                            {
                                Presenter.UpdateInstances(true);
                            }
                        }
                    }
                }
            }
        }

        private sealed partial class InstanceGrouper
        {
            /// <summary>
            /// Groups the ids by managed type in one pass. Progress expects one step per id and
            /// advances once per instance. Group order is whatever the dictionary's Values
            /// enumeration yields.
            /// </summary>
            public GroupedInstancesItem[] GroupInstances(AsyncWorkerBase worker)
            {
                Dictionary<ManagedType, GroupedInstancesItem> groups = new Dictionary<ManagedType, GroupedInstancesItem>();
                ProgressTracker progress = worker.ProgressTracker;
                progress.StartWork("Grouping instances", ProgressType.Determinate, false);
                progress.ExpectedTotalProgress = Presenter.instanceIds.Count;
                // The comparison's read lock covers the data-flags query and the whole loop, and
                // finally releases it on cancellation too.
                Comparison.EnterRead();
                ComparedDataFlag dataFlags = Comparison.GetFullComparedTypeFlags(true, true);
                try
                {
                    foreach (TypeInstanceId instanceId in Presenter.instanceIds)
                    {
                        worker.CheckCancelled();
                        TypeInstanceAccessor accessor = Comparison.GetTypeInstanceAccessor(instanceId);
                        RuntimeTypeId typeId = accessor.TypeId;
                        ManagedType type = Session.GetManagedType(typeId);
                        GroupedInstancesItem groupedItem;
                        // The first instance of a type creates its group and attaches the type's
                        // issues if they are already loaded. Later issue loads are applied by
                        // PresentTypeIssues.
                        if (!groups.TryGetValue(type, out groupedItem))
                        {
                            groupedItem = new GroupedInstancesItem(type, dataFlags, ((PresenterBase)Presenter).NameProvider);
                            groups.Add(type, groupedItem);
                            FoundAnalysisIssue[] issues;
                            if (Presenter.m_typeIssues != null && Presenter.m_typeIssues.TryGetValue(type, out issues))
                            {
                                groupedItem.AssignAnalysisIssues(issues);
                            }
                        }

                        // Each instance is added with the held and reachable values known at this
                        // moment, so groups may start with partial values.
                        groupedItem.AddInstance(instanceId, ref accessor, FieldsRetriever.GetHeldInstances(instanceId), FieldsRetriever.GetReachableInstances(instanceId), type.IsArray);
                        progress.IncreaseProgress();
                    }
                }
                finally
                {
                    Comparison.LeaveRead();
                }

                return CollectionExtensions.ToArray<GroupedInstancesItem>(groups.Values);
            }
        }

        private sealed partial class SizeCompletionHandler
        {
            /// <summary>
            /// On success, the size and held calculations are restarted if needed and the filter
            /// results presented. A failure caused by modified cached data reruns the instance
            /// update with refresh. Other failures and cancellations do nothing here.
            /// </summary>
            public void OnSizeCompleted(AsyncOp op)
            {
                if (op.HasResult)
                {
                    this.Presenter.UpdateSizeWithChildren();
                    this.Presenter.UpdateHeldBytes();
                    this.Presenter.PresentFilterResults(this.Requests);
                    return;
                }

                if (op.Error is CachedDataModifiedException)
                {
                    this.Presenter.UpdateInstances(true);
                }
            }
        }

        private sealed partial class FilterWorker
        {
            /// <summary>
            /// Runs under the comparison's read lock with held-instance writes suspended. The locks
            /// are released in reverse order by the two finally blocks.
            /// </summary>
            public void ApplyFilters(AsyncWorkerBase worker)
            {
                Comparison.EnterRead();
                try
                {
                    // The current MaxInstances is copied into the filter before any group is
                    // filtered, so every request in this run uses the same cap.
                    this.Filter.MaxInstances = Context.Presenter.MaxInstances;
                    CachedCountDictionary heldInstances = Comparison.HeldInstances;
                    heldInstances.SuspendWrite();
                    try
                    {
                        InstanceFieldsRetriever fieldsRetriever = new InstanceFieldsRetriever(Comparison, ((PresenterBase)Context.Presenter).NameProvider, ReachableSizes, Comparison.HeldInstances, IssueLevels, true);
                        foreach (GroupRequest request in Context.Requests)
                        {
                            // A group without an id list is filtered as an empty list.
                            FilteredInstances filtered = Comparison.FilterTypeInstances(request.Group.InstanceIds ?? (IList<TypeInstanceId>)ArrayUtilities<TypeInstanceId>.Empty, this.Filter, fieldsRetriever, worker);
                            ReadOnlyCollection<TypeInstanceId> filteredIds = new ReadOnlyCollection<TypeInstanceId>(filtered.InstanceIds);
                            // Stores the filtered ids together with the retrieval state and the
                            // total count, which UpdateErrorMessage uses in its truncation text.
                            request.SetFilteredInstances(filteredIds, filtered.RetrievedInstances, filtered.TotalInstancesCount);
                            request.Entries = TypeInstancesPresenter.CreateInstanceEntries(filteredIds, filtered.RetrievedInstances, TypeInfo, ReferencesOption, fieldsRetriever, Comparison, AnalysisResult, NameProvider);
                            // The filter's own summary flags are extended with the presenter's
                            // per-instance column flags before being attached to the request.
                            Context.Presenter.InitInstancesSummaryFlags(filtered.SummaryFlags);
                            request.SummaryFlags = filtered.SummaryFlags;
                        }
                    }
                    finally
                    {
                        heldInstances.ResumeWrite();
                    }
                }
                finally
                {
                    Comparison.LeaveRead();
                }
            }
        }

        #endregion
    }
}
