/*
 * Builds, filters and refreshes the rows of type instances shown in a comparison view, and keeps
 * those rows in step with background operations. Command bindings enable or relabel commands based
 * on the current selection. Filters are wrapped in small predicate classes and passed to
 * FilterInstances or FilterInstanceIds. CreateInstances turns instance ids into InstanceEntry
 * rows, reading sizes, value text and issue levels through InstanceFieldsRetriever. Progress
 * handlers throttle updates to SIZES_UPDATE_INTERVAL, and ResetBackground, OnClosing and Dispose
 * cancel the operations and detach the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using GaltaVan.UI;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;

namespace App.Views
{
    internal sealed partial class PresenterBase : ComparisonPresenter, global::X.ICommandHost, global::X.IBrowserPresenter, IDisposable
    {
        /// <summary>
        /// Adds a handler to m_refreshed without taking a lock. The loop reads the current delegate
        /// and builds the combined one. If another thread replaced m_refreshed between that read
        /// and the CompareExchange, the loop retries, so a concurrent add or remove is never lost.
        /// </summary>
        public void AddRefreshed(EventHandler handler)
        {
            EventHandler current;
            EventHandler updated;
            do
            {
                current = m_refreshed;
                updated = (EventHandler)Delegate.Combine(current, handler);
            }
            while (Interlocked.CompareExchange(ref m_refreshed, updated, current) != current);
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as AddRefreshed, but with Delegate.Remove. Removing
        /// a handler that is not in the list yields the same delegate, so the exchange succeeds and
        /// nothing changes.
        /// </summary>
        public void RemoveRefreshed(EventHandler handler)
        {
            EventHandler current;
            EventHandler updated;
            do
            {
                current = m_refreshed;
                updated = (EventHandler)Delegate.Remove(current, handler);
            }
            while (Interlocked.CompareExchange(ref m_refreshed, updated, current) != current);
        }

        /// <summary>
        /// Declared with new, so this event hides a base member of the same name. Code holding a
        /// base-class reference subscribes to the base member, not to this one.
        /// </summary>
        public new event EventHandler Changed;

        /// <summary>
        /// Registers three bindings on c. The SaveToFile handlers are anonymous methods that
        /// capture c, so they act on the settings object passed in rather than on m_config.
        /// </summary>
        private void SetCommandBindings(CommandSettings c)
        {
            c.CommandBindings.Add(new UICommandBinding(ItemCommands.ViewNetMemType, EditTypeExecuted, ViewTypeUpdate));
            c.CommandBindings.Add(new UICommandBinding(ItemCommands.AnalyzeType, AnalyzeTypeExecuted, ShowTypeDetailsUpdate));
            c.CommandBindings.Add(new UICommandBinding(ItemCommands.SaveToFile,
                delegate(object sender, ProcessUICommandEventArgs args)
                {
                    c.SaveToFile();
                }, 
                delegate(object sender, UpdateUICommandEventArgs args)
                {
                    // SaveToFile is enabled whenever at least one instance is selected. Otherwise
                    // it is enabled only if c is a GroupedSource with exactly one selected group,
                    // and then its text becomes "Show details". For example, zero instances and
                    // two selected groups leave Enabled unassigned.
                    InstanceEntry[] selected = c.GetSelectedInstances();
                    if (selected.Length > 0)
                    {
                        args.CommandUpdater.Enabled = true;
                    }
                    else
                    {
                        GroupedSource groupedSource = c as GroupedSource;
                        if (groupedSource != null)
                        {
                            GroupedInstancesItem[] groups = groupedSource.GetSelectedGroups();
                            if (groups.Length == 1)
                            {
                                args.CommandUpdater.Text = "Show details";
                                args.CommandUpdater.Enabled = true;
                            }
                        }
                    }
                    // Handled is set on every path, including the one where Enabled is never
                    // assigned.
                    args.Handled = true;
                }));
        }

        /// <summary>
        /// Any option property change reapplies all options, whichever property e names.
        /// </summary>
        private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyOptions();
        }

        /// <summary>
        /// Uses the same Refresh(false) call that CalculateGroupSummaryFlags makes after pushing
        /// new flags.
        /// </summary>
        private void MergeTypeChanged(object sender, EventArgs e)
        {
            Refresh(false);
        }

        /// <summary>
        /// Enabled only for exactly one selected instance, so both no selection and a multiple
        /// selection disable the command. ViewTypeUpdate delegates here.
        /// </summary>
        private void AnalyzeTypeUpdate(UpdateUICommandEventArgs args)
        {
            args.CommandUpdater.Enabled = GetSelectedInstances().Length == 1;
            args.Handled = true;
        }

        /// <summary>
        /// Maps the selected entries to their ids in the same order; an empty selection gives an
        /// empty array.
        /// </summary>
        public TypeInstanceId[] GetInstanceIds()
        {
            InstanceEntry[] selectedInsts = GetSelectedInstances();
            return Array.ConvertAll(selectedInsts,
                delegate(InstanceEntry inst) { return inst.InstanceId; });
        }

        public override void Refresh()
        {

        }

        public override bool IsIdle
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Write-only setter whose value, including null, goes straight to FilterFilled. m_config
        /// must be a CommandSettings or the cast throws InvalidCastException.
        /// </summary>
        public bool? FilteredFilled
        {
            set
            {
                ((CommandSettings)m_config).FilterFilled =
                    value;
            }
        }

        /// <summary>
        ///  Adds a callstack filter to this instance.
        /// </summary>
        /// <param name="pathFunctions">The functions to include in the filter.</param>
        /// <param name="exactPath">Flag indicating whether the filter given in <paramref name="pathFunctions"/> is an exact filter, 
        /// i.e. if it matches the complete callstack</param>
        public void ApplyFilter(FunctionBase[] pathFunctions, bool exactPath,
            IncludeAllocations includeAllocations,
            FunctionVisibilityLevel minShowLevel, FunctionVisibilityLevel minSearchLevel)
        {
            // The predicate returns false for any instance without a call stack, and for every
            // instance when pathFunctions is null.
            FilterInstances(
                delegate(TypeInstance inst)
                {
                    CallStack stack = inst.CallStack;
                    return stack != null &&
                        pathFunctions != null &&
                        Session.CallStacksEquals(pathFunctions, stack, exactPath, includeAllocations, minShowLevel,
                        minSearchLevel);
                });
        }


        /// <summary>
        /// RootPathFilter returns false for every instance when path is null.
        /// </summary>
        public void FilterByRootPath(TypeRootPathInfo path)
        {
            RootPathFilter filter = new RootPathFilter(path);
            FilterInstances(filter.ContainsInstance);
        }

        /// <summary>
        /// InstanceIdFilter matches nothing when ids is null. Each tested id costs a scan of up to
        /// ids.Length entries.
        /// </summary>
        public void FilterByInstances(TypeInstanceId[] ids)
        {
            InstanceIdFilter filter = new InstanceIdFilter(ids);
            FilterInstanceIds(filter.ContainsId);
        }

        /// <summary>
        /// True only when the view option is on and the filter source is NonGenericTypes; for any
        /// other source the option is ignored.
        /// </summary>
        private bool GroupByType
        {
            get
            {
                return m_viewOptions.GroupByType && m_filterSource == FilterSource.NonGenericTypes;
            }
        }

        /// <summary>
        /// With initTabs true, this first cancels the sizes operation and pending work, and it also
        /// drops the grouping and find-issues operations. With false, only the generation-sizes and
        /// type-instances operations are cancelled. Each field is set to null after Cancel, so a
        /// completion handler that compares its sender with the field ignores the stale operation,
        /// as OnGroupingCompleted does.
        /// </summary>
        private void ResetBackground(bool initTabs)
        {
            if (initTabs)
            {
                CancelSizesOp();
                CancelPendingWork();
            }

            if (generationSizesOp != null)
            {
                generationSizesOp.Cancel();
                generationSizesOp = null;
            }
            if (getTypeInstancesOperation != null)
            {
                getTypeInstancesOperation.Cancel();
                getTypeInstancesOperation = null;
            }
            if (initTabs)
            {
                if (getGroupedInstancesOperation != null)
                {
                    getGroupedInstancesOperation.Cancel();
                    getGroupedInstancesOperation = null;
                }
                if (findIssuesOp != null)
                {
                    findIssuesOp.Cancel();
                    findIssuesOp = null;
                }
            }
        }

        /// <summary>
        /// HasAge needs both full instance tracking and TypeGraph. HasDisposed needs a disposable
        /// reference type and grouped instances, and HasRootKind needs a GC handle pseudo type.
        /// When m_refType is null, only the first two flags are set.
        /// </summary>
        private void InitSummaryFlags(InstancesSummaryFlags flags)
        {
            flags.HasNewRemoved = HasNewAndRemovedData;
            flags.HasAge = HasFullInstanceTracking && this.TypeGraph;
            if (m_refType != null)
            {
                if (m_refType.IsDisposable && UseGroupedInstances)
                {
                    flags.HasDisposed = true;
                }
                if (m_refType.IsGCHandlePseudoType)
                {
                    flags.HasRootKind = true;
                }
            }
        }

        /// <summary>
        /// Derives the array-usage and leak flags from the current groups. It then hands them to
        /// the grid together with the groups and refreshes.
        /// </summary>
        private void CalculateGroupSummaryFlags()
        {
            InstancesSummaryFlags flags = new InstancesSummaryFlags();
            InitGroupSummaryFlags(flags);

            // HasAllArrayUsage starts true only when there is at least one group, and any group
            // without ArrayComponentsCount clears it. Any group with that count sets
            // HasAnyArrayUsage. For example, counts {5, null} give Any true and All false, while
            // zero groups leave both false.
            if (m_groupedInstances.Length > 0)
                flags.HasAllArrayUsage = true;
            foreach (GroupedInstancesItem group in m_groupedInstances)
            {
                if (group.ArrayComponentsCount != null)
                {
                    flags.HasAnyArrayUsage = true;
                }
                else
                {
                    flags.HasAllArrayUsage = false;
                }
                if (group.MemoryLeakInstancesCount > 0)
                {
                    flags.HasMemLeak = true;
                }
            }
            m_typeGraphGrid.SetSummaryFlags(m_groupedInstances, flags);
            Refresh(false);
        }

        /// <summary>
        /// Real rows are built only when filterInfo is non-null; otherwise the list holds at most
        /// the marker row. The marker row is appended after all real rows: InstanceEntry(false) for
        /// IncompleteSession, InstanceEntry(true) for TruncatedInstances, and nothing for other
        /// values.
        /// </summary>
        private static List<InstanceEntry> CreateInstances(IList<TypeInstanceId> instIds, RetrievedInstances retrievedInstances,
            ComparedTypeInfo filterInfo, ReferencesOption referencesOption,
            InstanceFieldsRetriever retriever, ProfilerComparison profilerComparison, AnalysisResult analysisResult)
        {
            List<InstanceEntry> items = new List<InstanceEntry>();
            if (filterInfo != null)
            {
                IDictionary<TypeInstanceId, FoundAnalysisIssue[]> typeIssues = null;
                if (analysisResult != null)
                {
                    // Issues are looked up by the single type when the filter holds exactly one
                    // type, and by the whole filter otherwise. Without an analysis result,
                    // typeIssues stays null and every row gets a null issue level.
                    if (filterInfo.Types.Count == 1)
                    {
                        typeIssues = analysisResult.GetTypeInstanceIssues(filterInfo.Types[0]);
                    }
                    else
                    {
                        typeIssues = analysisResult.GetTypeInstanceIssues(filterInfo.Filter);
                    }
                }

                // Adds one entry per id in order, so row i corresponds to instIds[i].
                for (int i = 0; i < instIds.Count; i++)
                {
                    TypeInstance inst = profilerComparison.GetTypeInstance(instIds[i]);
                    InstanceEntry item = CreateInstanceEntry(inst, filterInfo, referencesOption, typeIssues, retriever,
                        profilerComparison);
                    items.Add(item);
                }
            }
            switch (retrievedInstances)
            {
                case RetrievedInstances.IncompleteSession:
                    items.Add(new InstanceEntry(false));
                    break;
                case RetrievedInstances.TruncatedInstances:
                    items.Add(new InstanceEntry(true));
                    break;
            }

            return items;
        }

        /// <summary>
        /// The referrer count adds identified root referrers to the references counted under
        /// referencesOption; for example, 3 referrers and 1 root referrer give 4. Age is computed
        /// from the GC count of the instance's own runtime.
        /// </summary>
        private static InstanceEntry CreateInstanceEntry(TypeInstance inst,
            ComparedTypeInfo filterInfo, ReferencesOption referencesOption, IDictionary<TypeInstanceId, FoundAnalysisIssue[]> typeIssues,
            InstanceFieldsRetriever retriever, ProfilerComparison profilerComparison)
        {
            bool hasNewRemoved = inst.IsNew;
            int referrersCount = inst.GetReferrersCount(referencesOption);
            referrersCount += inst.IdentifiedRootReferrersCount;
            AnalysisInfoLevel? issueLevel = GetInstanceIssueLevel(inst.InstanceId, typeIssues);

            int runtimeGcCount = profilerComparison.GetGcCount(inst.Runtime);
            ManagedType type = inst.ManagedType;
            string valueString = null;
            // Only primitives and value types get a value string, and the retriever caches it by
            // instance id.
            if (type.IsPrimitive || type.IsValueType)
                valueString = retriever.FormatValue(inst);
            InstanceEntry entry = new InstanceEntry(hasNewRemoved, inst.IsDisposed, inst.IsMemoryLeak,
                inst.InstanceId, valueString,
                inst.ManagedType, referrersCount, inst.Size, 
                retriever.GetReachableInstances(inst.InstanceId), 
                retriever.GetHeldInstances(inst.InstanceId), inst.GetAge(runtimeGcCount), issueLevel);

            // Arrays get array usage, and GC handle pseudo types get a root kind; all other types
            // get neither.
            if (type.IsArray)
            {
                entry.m_arrayUsage = inst.GetArrayUsage();
            }
            else if (type.IsGCHandlePseudoType)
            {
                GCHandleRootReferrer rootFromGCHandle = profilerComparison.GetRootFromGCHandle(inst.InstanceId);
                // Falls back to RootFlags.Unknown when no GC handle root is found for the id.
                RootFlags flags = rootFromGCHandle != null ? rootFromGCHandle.RootFlags : RootFlags.Unknown;
                entry.m_rootKind = new RootKindInfo(flags);
            }
            return entry;
        }

        /// <summary>
        /// Returns the issue level with the highest integer value. For example, levels whose enum
        /// values are 1, 3 and 2 yield the one with 3. It returns null when the dictionary is null,
        /// has no entry for the id, or holds a null or empty array.
        /// </summary>
        private static AnalysisInfoLevel? GetInstanceIssueLevel(TypeInstanceId instId, IDictionary<TypeInstanceId, FoundAnalysisIssue[]> typeIssues)
        {
            FoundAnalysisIssue[] issues;
            AnalysisInfoLevel? issueLevel = null;
            if (typeIssues != null && typeIssues.TryGetValue(instId, out issues) && issues != null)
            {
                foreach (FoundAnalysisIssue issue in issues)
                {
                    if (issueLevel == null || (int)issueLevel < (int)issue.Level)
                        issueLevel = issue.Level;
                }
            }
            return issueLevel;
        }

        /// <summary>
        /// Clearing both issue maps makes later lookups through GetInstanceIssueLevel return null.
        /// The base class closes first, and operations are cancelled last.
        /// </summary>
        protected internal override void OnClosing()
        {
            base.OnClosing();

            m_typeInstanceIssues = null;
            m_filterTypeIssues = null;
            CancelAllOperations();
        }

        /// <summary>
        /// Cancel runs under the lock on m_sizesDictionary, so it cannot interleave with other code
        /// holding that lock. Returns true only if an operation existed.
        /// </summary>
        private bool CancelSizesOp()
        {
            if (m_sizesOperation != null)
            {
                lock (m_sizesDictionary)
                {
                    m_sizesOperation.Cancel();
                }
                m_sizesOperation = null;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Ignores progress from an operation that is no longer current. UpdateUnnecessaryMemory
        /// runs at most once per SIZES_UPDATE_INTERVAL (100 ms): if the last update was at t,
        /// events at t+40 and t+90 are skipped and an event at t+130 updates.
        /// </summary>
        private void sizesOp_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
        {
            if ((object)m_sizesOperation == sender && m_sizesOperation.HasPendingResult)
            {
                TickCount tickNow = TickCount.Now;
                if ((tickNow - lastSizesUpdate) >= SIZES_UPDATE_INTERVAL)
                {
                    UpdateUnnecessaryMemory();
                    // The time is read again after the update, so the interval is measured from
                    // the end of the update work rather than from tickNow.
                    lastSizesUpdate = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Marks counts valid. If fewer sizes were stored than there are instance ids, for example
        /// 9 sizes for 10 ids, it records the error. The null check shows the error only once.
        /// </summary>
        private void FinalizingSizesOp()
        {
            m_allocCountValid = true;
            if (m_sizesDictionary.Count < m_typeInstanceIds.Count && m_sizesErrorString == null)
            {
                m_sizesErrorString = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
                ShowErrorString();
            }
        }

        private void retrieveInstancesOperation_Completed(object sender, OperationCompletedEventArgs e)
        {
            // The operation is cleared and the instances updated only when there is a result.
            // DoRefreshClean runs whether or not a result exists.
            if (e.HasResult)
            {
                retrieveInstancesOperation = null;
                m_hasGroupedInstances = true;
                UpdateCompleteInstances();
            }
            DoRefreshClean();
        }

        private void ItemsListOp_ProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
        {
            // Uses the same sender check and throttle as sizesOp_ProgressChanged, reusing
            // SIZES_UPDATE_INTERVAL but with its own timestamp.
            if (sender == (object)retrieveInstancesOperation && retrieveInstancesOperation.HasPendingResult)
            {
                TickCount tickNow = TickCount.Now;
                if ((tickNow - lastRetrieveInstancesUpdate) >= SIZES_UPDATE_INTERVAL)
                {
                    UpdateCompleteInstances();
                    lastRetrieveInstancesUpdate = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Re-reads each entry's issue level from m_typeInstanceIssues, page by page, then marks
        /// each page seen. After OnClosing the map is null, so every level becomes null.
        /// </summary>
        private void UpdateCompanyAnalysis()
        {
            foreach (InstanceCollection<InstanceEntry> page in EnumerateBacktraceItems())
            {
                foreach (InstanceEntry entry in page)
                {
                    entry.SetAnalysisIssue(GetInstanceIssueLevel(entry.InstanceId, m_typeInstanceIssues));
                }
                page.MarkAsSeen();
            }
        }

        private void ResultsTabs_SelectedPageChanged(object sender, EventArgs e)
        {
            // Page changes raised while an update is in progress do not call Refresh(true) again.
            if (!m_refreshStatus.IsUpdating)
            {
                Refresh(true);
            }
        }

        /// <summary>
        /// Dispose detaches this handler from both m_config and m_typeGraphGrid. It forwards their
        /// cache-cleared notifications to Refreshed subscribers, with the presenter as sender.
        /// </summary>
        private void m_profilerSessionData_ClearedCache(object sender, EventArgs e)
        {
            if (m_refreshed != null)
                m_refreshed(this, EventArgs.Empty);
        }

        private void OnItemsChanged(object sender, EventArgs e)
        {
            // Columns are updated before items here, while OnGroupingCompleted updates items
            // first.
            UpdateColumns();
            UpdateItems();
        }

        public override global::X.ParentPresenter CreateViewState()
        {
            return base.CreateViewState();
        }

        /// <summary>
        /// The base class is disposed first, then work and the sizes operation are cancelled, then
        /// each handler is detached. The casts require m_config and m_typeGraphGrid to be
        /// CommandSettings.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            CancelPendingWork();
            CancelSizesOp();
            ((CommandSettings)m_config).SelectedPageChanged -= ResultsTabs_SelectedPageChanged;
            ((CommandSettings)m_config).CacheCleared -= m_profilerSessionData_ClearedCache;
            ((CommandSettings)m_config).ItemsChanged -= OnItemsChanged;
            m_typeGraphGrid.GroupingChanged -= MergeTypeChanged;
            ((CommandSettings)m_typeGraphGrid).CacheCleared -= m_profilerSessionData_ClearedCache;
            ((global::X.NotifyingObject)m_viewOptions).PropertyChanged -= Options_PropertyChanged;
        }

        private void ViewTypeUpdate(object sender, UpdateUICommandEventArgs args)
        {
            AnalyzeTypeUpdate(args);
        }

        /// <summary>
        /// Hides the command unless m_typeInfo is a ComparedFilterInfo. Otherwise it is enabled for
        /// exactly one selected instance and relabelled.
        /// </summary>
        private void ShowTypeDetailsUpdate(object sender, UpdateUICommandEventArgs args)
        {
            if (m_typeInfo is ComparedFilterInfo)
            {
                InstanceEntry[] selected = GetSelectedInstances();
                args.CommandUpdater.Enabled = selected.Length == 1;
                args.CommandUpdater.Text = "Show Type details";
            }
            else
            {
                args.CommandUpdater.Visible = false;
            }
            args.Handled = true;
        }

        /// <summary>
        /// Acts only if op is still the current grouping operation, so an operation dropped by
        /// ResetBackground is ignored. The field is cleared even when there is no result. With a
        /// result, the groups are stored and the view, summary flags (which trigger Refresh(false))
        /// and analysis state are updated.
        /// </summary>
        private void OnGroupingCompleted(AsyncOp<GroupedInstancesItem[]> op)
        {
            if ((object)getGroupedInstancesOperation == op)
            {
                getGroupedInstancesOperation = null;
                if (op.HasResult)
                {
                    m_groupedInstances = op.Result;
                    UpdateItems();
                    UpdateColumns();
                    CalculateGroupSummaryFlags();
                    UpdateAnalysisState();
                }
            }
        }

        /// <summary>
        /// Sets the logger and the 100 ms interval that both progress handlers use to throttle
        /// updates.
        /// </summary>
        static PresenterBase()
        {
            logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter");
            SIZES_UPDATE_INTERVAL = TimeSpan.FromMilliseconds(100);
        }

        private sealed class GroupResult
        {
        }

        /// <summary>
        /// Supplies per-instance sizes, issue levels and value text for rows. Value strings are
        /// cached in m_valueStrings; reachable-size reads lock that dictionary, while held sizes
        /// are read without a lock and may be absent.
        /// </summary>
        private sealed class InstanceFieldsRetriever : IDynamicInstanceFieldsRetriever
        {
            private readonly Dictionary<TypeInstanceId, string> m_valueStrings;
            private readonly ProfilerComparison m_comparison;
            private readonly IDictionary<TypeInstanceId, ExtendedSize> m_reachableSizes;
            private readonly CachedCountDictionary m_heldSizes;
            private readonly IDictionary<TypeInstanceId, FoundAnalysisIssue[]> m_issues;

            internal InstanceFieldsRetriever(ProfilerComparison comparison, IDictionary<TypeInstanceId, ExtendedSize> reachableSizes,
                CachedCountDictionary heldSizes, IDictionary<TypeInstanceId, FoundAnalysisIssue[]> issues, bool flag)
            {
                m_valueStrings = new Dictionary<TypeInstanceId, string>();
                m_comparison = comparison;
                m_reachableSizes = reachableSizes;
                m_heldSizes = heldSizes;
                m_issues = issues;
            }

            /// <summary>
            /// Returns null when no reachable size is recorded for the id.
            /// </summary>
            public ExtendedSize? GetReachableInstances(TypeInstanceId instId)
            {
                lock (m_reachableSizes)
                {
                    ExtendedSize size;
                    if (m_reachableSizes.TryGetValue(instId, out size))
                        return size;
                    return null;
                }
            }

            /// <summary>
            /// Returns null when the held-size map is null or has no entry.
            /// </summary>
            public ExtendedSize? GetHeldInstances(TypeInstanceId instId)
            {
                ExtendedSize size;
                if (m_heldSizes != null && m_heldSizes.TryGetValue(instId, out size))
                    return size;
                return null;
            }

            public AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId instId)
            {
                return GetInstanceIssueLevel(instId, m_issues);
            }

            /// <summary>
            /// Checks the cache first. On a miss, it resolves the type through the accessor's
            /// TypeId in the primary session and loads the full instance only for primitives and
            /// value types; FormatValue then caches the text.
            /// </summary>
            public string GetValueString(TypeInstanceId instId)
            {
                string valueString;
                if (m_valueStrings.TryGetValue(instId, out valueString))
                    return valueString;

                TypeInstanceAccessor accessor = m_comparison.GetTypeInstanceAccessor(instId);
                ManagedType type = m_comparison.PrimarySession.GetManagedType(accessor.TypeId);
                if (type.IsPrimitive || type.IsValueType)
                {
                    TypeInstance inst = m_comparison.GetTypeInstance(instId);
                    return FormatValue(inst);
                }
                return null;
            }

            /// <summary>
            /// A null instance, or one that is not a primitive or value type, yields null and is
            /// not cached. Only the main text is cached; extraText is discarded.
            /// </summary>
            internal string FormatValue(TypeInstance inst)
            {
                if (inst != null)
                {
                    string valueString;
                    if (m_valueStrings.TryGetValue(inst.InstanceId, out valueString))
                        return valueString;

                    ManagedType type = inst.ManagedType;
                    if (type.IsPrimitive || type.IsValueType)
                    {
                        string text;
                        string extraText;
                        ProfilerUtilities.GetValueText(m_comparison, inst, new NameOptions() { IncludeValue = true }, out text, out extraText);
                        m_valueStrings.Add(inst.InstanceId, text);
                        return text;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Matches instances whose call stack equals the stored one under m_depth and m_level. A
        /// null stack on either side never matches.
        /// </summary>
        private sealed class CallStackFilter
        {
            private readonly ProfilerSession m_session;
            private readonly CallStack m_callStack;
            private readonly int m_depth;
            private readonly FunctionVisibilityLevel m_level;

            internal CallStackFilter(ProfilerSession session, CallStack callStack, int depth, FunctionVisibilityLevel level)
            {
                m_session = session;
                m_callStack = callStack;
                m_level = level;
                m_depth = depth;
            }

            internal bool MatchesCallStack(TypeInstance inst)
            {
                CallStack stack = inst.CallStack;
                return stack != null && m_callStack != null && m_session.CallStacksEquals(m_callStack, stack, m_depth, m_level);
            }
        }

        private sealed class RootPathFilter
        {
            private readonly TypeRootPathInfo m_path;

            internal RootPathFilter(TypeRootPathInfo path)
            {
                m_path = path;
            }

            internal bool ContainsInstance(TypeInstance inst)
            {
                return m_path != null && m_path.Contains(inst.InstanceId);
            }
        }

        private sealed class InstanceIdFilter
        {
            private readonly TypeInstanceId[] m_ids;

            internal InstanceIdFilter(TypeInstanceId[] ids)
            {
                m_ids = ids;
            }

            /// <summary>
            /// Returns true on the first equal id, so duplicate ids in the array do not change the
            /// result.
            /// </summary>
            internal bool ContainsId(TypeInstanceId instId)
            {
                if (m_ids == null) return false;
                for (int i = 0; i < m_ids.Length; i++)
                {
                    if (m_ids[i] == instId)
                        return true;
                }
                return false;
            }
        }
    }
}
