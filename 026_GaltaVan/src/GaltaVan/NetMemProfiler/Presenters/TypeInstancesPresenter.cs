/*
 * Presents the instances of a profiled type in an instances view. It wires view commands and
 * events to presenter handlers and drives background tasks whose results flow back into the
 * displayed rows. CreateInstances and CreateInstanceEntry turn instance ids into InstanceEntry
 * rows, reading held and reachable sizes and analysis levels through an InstanceRetriever. Running
 * tasks live in fields; SetInstanceActionStatus, StopInstanceRetrieval and Dispose cancel them and
 * set them to null. Both progress handlers act only while the sender is still the stored task, and
 * they refresh at most once per the 100 ms interval set in the static constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    using SizeComponentId = GaltaVan.Profiler.Memory.SizeComponentId;
    using SizeComponents = GaltaVan.Profiler.Memory.SizeComponents;
    using SizeStatisticsKind = GaltaVan.Profiler.Memory.SizeStatisticsKind;

    internal sealed partial class TypeInstancesPresenter : StatisticsPresenter, ITypeInstancesPresenter, IInstancesPresenter, IDisposable
    {
        /// <summary>
        /// Raised when the type instances or associated properties had changed.
        /// </summary>
        public event EventHandler TypeInstancesChanged;

        /// <summary>
        /// Raised when the type instance metadata had changed.
        /// </summary>
        public event EventHandler TypeInstanceMetadataChanged;

        #region Menu items

        /// <summary>
        /// Registers the three command bindings for the view. Instances and Properties use
        /// presenter methods, while Details uses an inline updater so it can query the view's
        /// selection and its optional grouped form directly.
        /// </summary>
        private void InitMenuItems(ITypeInstancesView view)
        {
            view.CommandBindings.Add(
                new UICommandBinding(
                    ApplicationCommands.Instances,
                    this.OnShowInstances,
                    this.OnUpdateShowInstances));

            view.CommandBindings.Add(
                new UICommandBinding(
                    ApplicationCommands.Properties,
                    this.OnShowProperties,
                    this.OnUpdateShowProperties));

            view.CommandBindings.Add(
                     new UICommandBinding(
                         ApplicationCommands.Details,
                         this.OnShowDetails,
                         delegate(object sndr, UpdateUICommandEventArgs e)
                         {
                             // Details is enabled when at least one instance row is selected.
                             // Failing that, it is enabled when the view supports grouping and
                             // exactly one group is selected; in that case the command text is
                             // also changed. A selection of two groups does not enable it here.
                             InstanceEntry[] instances = view.GetSelectedInstances();
                             if (instances.Length > 0)
                             {
                                 e.CommandUpdater.Enabled = true;
                             }
                             else
                             {
                                 IGroupedInstancesView groupedView = view as IGroupedInstancesView;
                                 if (groupedView != null)
                                 {
                                     GroupedInstancesItem[] groups = groupedView.GetSelectedGroups();
                                     if (groups.Length == 1)
                                     {
                                         e.CommandUpdater.Text = "Show details";
                                         e.CommandUpdater.Enabled = true;
                                     }
                                 }
                             }
                             // The update is marked handled on every path, whether or not the
                             // command was enabled.
                             e.Handled = true;
                         }));
        }

        /// <summary>
        /// Any global setting change rebuilds the columns, whichever property changed.
        /// </summary>
        private void m_GlobalSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateColumns();
        }

        private void m_Statistics_ShowArrayUsageChanged(object sender, EventArgs e)
        {
            UpdateInstances(false);
        }

        /// <summary>
        /// Shared updater for commands that need exactly one selected instance: zero or two
        /// selected rows both disable the command.
        /// </summary>
        private void UpdateSingleSelectionCommand(UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = GetSelectedInstances().Length == 1;
            e.Handled = true;
        }

        private void OnUpdateShowInstances(object sender, UpdateUICommandEventArgs e)
        {
            UpdateSingleSelectionCommand(e);
        }

        private void OnUpdateShowProperties(object sender, UpdateUICommandEventArgs e)
        {
            // The command applies only when the current filter is a compared filter. It is then
            // enabled for a single selected instance and relabelled; for any other filter kind it
            // is hidden.
            if (m_FilterInfo is ComparedFilterInfo)
            {
                InstanceEntry[] instances = GetSelectedInstances();
                e.CommandUpdater.Enabled = (instances.Length == 1);
                e.CommandUpdater.Text = "Show Type details";
            }
            else
            {
                e.CommandUpdater.Visible = false;
            }
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Gets the id of the single selected instance entry.
        /// </summary>
        public TypeInstanceId SelectedInstanceId
        {
            // Reads the view's single selected entry and returns TypeInstanceId.Empty when nothing
            // is selected, so callers compare against Empty instead of checking for null.
            get
            {
                InstanceEntry ie = ((ITypeInstancesView)View).SelectedInstance;
                if (ie != null)
                {
                    return ie.InstanceId;
                }
                else
                {
                    return TypeInstanceId.Empty;
                }
            }
        }

        private int MaxInstances
        {
            // Falls back to a limit of 2000 instances while no global settings object is present;
            // otherwise the configured MaxInstances is used.
            get
            {
                if (m_GlobalSettings == null)
                {
                    return 2000;
                }
                else
                {
                    return m_GlobalSettings.MaxInstances;
                }
            }
        }

        public override void OnUpdatePrinting()
        {
        }

        public override bool CanSave
        {
            get
            {
                return base.CanSave;
            }
        }

        /// <summary>
        /// Passes the nullable tri-state value straight through to the view, which holds the actual
        /// state.
        /// </summary>
        public bool? StateTypeInstance
        {
            get
            {
                return View.StateTypeInstance;
            }
            set
            {
                View.StateTypeInstance = value;
            }
        }

        #region ITypeInstancesPresenter Members
        /// <summary>
        /// Displays the type instances in the view.
        /// </summary>
        public void SetInstances(
            FunctionBase[] functions,
            bool individuallySelectedAllocations,
            IncludeAllocations functionAllocations,
            FunctionVisibilityLevel visibilityLevel,
            FunctionVisibilityLevel basisVisibilityLevel)
        {
            // The delegate captures the method arguments and is evaluated once per TypeInstance
            // when SetItems applies it. Each instance is tested against the function selection and
            // the visibility levels through IsIncludedAllocation.
            Predicate<TypeInstance> includedAllocationsFilter =
                delegate(TypeInstance instance)
                {
                    return IsIncludedAllocation(
                        instance,
                        functions,
                        individuallySelectedAllocations,
                        functionAllocations,
                        visibilityLevel,
                        basisVisibilityLevel);
                };

            this.SetItems(includedAllocationsFilter);
        }

        /// <summary>
        /// Displays the type instances in the view.
        /// </summary>
        public void SetInstances(TypeRootPathInfo typeRootPathInfo)
        {
            // Restricts the items to instances whose ids are contained in the given root path
            // info; a null info makes the filter match nothing.
            RootPathFilter includedAllocationsFilter = new RootPathFilter(typeRootPathInfo);

            this.SetItems(new Predicate<TypeInstance>(includedAllocationsFilter.Matches));
        }

        /// <summary>
        /// True only when grouping by type is turned on in the global settings and the current
        /// grouping mode is also Type; either condition alone gives false.
        /// </summary>
        private bool IndividualGrouping
        {
            get
            {
                return m_GlobalSettings.GroupByType && m_GroupingMode == FilterGrouping.Type;
            }
        }

        /// <summary>
        /// Always cancels and clears the two type-data tasks. When rebuildGrouping is true, it also
        /// stops reachable-size retrieval and instance analysis and cancels the grouping task and
        /// the analysis worker. Clearing the fields makes completion handlers that compare the
        /// sender with the field, such as OnGroupingCompleted and AnalysisCompleted, ignore results
        /// from the cancelled operations.
        /// </summary>
        private void SetInstanceActionStatus(bool rebuildGrouping)
        {
            if (rebuildGrouping)
            {
                this.StopInstanceRetrieval();
                this.StopInstanceAnalysis();
            }

            if (this.m_IndividualTypeDataTask != null)
            {
                this.m_IndividualTypeDataTask.Cancel();
                this.m_IndividualTypeDataTask = null;
            }

            if (m_TypeDataTask != null)
            {
                m_TypeDataTask.Cancel();
                m_TypeDataTask = null;
            }

            if (rebuildGrouping)
            {
                if (m_GroupingTask != null)
                {
                    m_GroupingTask.Cancel();
                    m_GroupingTask = null;
                }

                if (m_AnalysisWorker != null)
                {
                    m_AnalysisWorker.Cancel();
                    m_AnalysisWorker = null;
                }
            }
        }

        /// <summary>
        /// Sets the summary flags that depend on the current type. HasAge requires both CanShowAge
        /// and ShowCalculatedAge. HasDisposed and HasRootKind are only raised when cached type data
        /// exists, the first also requiring that disposable tracking applies.
        /// </summary>
        private void UpdateAllocationsSummary(InstancesSummaryFlags flags)
        {
            flags.HasNewRemoved = base.ShowNewRemoved;
            flags.HasAge = CanShowAge && ShowCalculatedAge;
            if (m_CachedTypeData != null)
            {
                if (m_CachedTypeData.IsDisposable && base.IsDisposableApplicable)
                {
                    flags.HasDisposed = true;
                }

                if (m_CachedTypeData.IsGCHandlePseudoType)
                {
                    flags.HasRootKind = true;
                }
            }
        }

        /// <summary>
        /// Recomputes the memory summary from the current groups inside one view update batch, then
        /// refreshes the instance list without a rebuild.
        /// </summary>
        private void UpdateAllocationsSummary()
        {
            using (UpdateHandle uh = InstancesView.BeginUpdate())
            {
                InstancesSummaryFlags flags = new InstancesSummaryFlags();
                InitSummaryStatistics(flags);

                // HasAllArrayUsage starts true only for a non-empty group list, and any group
                // without array component counts clears it. With groups [array, non-array],
                // HasAnyArrayUsage becomes true and HasAllArrayUsage false; with no groups, both
                // stay false.
                if (m_GroupedInstances.Length > 0)
                {
                    flags.HasAllArrayUsage = true;
                }

                foreach (GroupedInstancesItem gii in m_GroupedInstances)
                {
                    if (gii.ArrayComponentsCount != null)
                    {
                        flags.HasAnyArrayUsage = true;
                    }
                    else
                    {
                        flags.HasAllArrayUsage = false;
                    }
                    // A null leak count fails the greater-than test, so only groups with a known
                    // positive leak count raise HasMemLeak.
                    if ((gii.MemoryLeakInstancesCount > 0) && (gii.MemoryLeakInstancesCount != null))
                    {
                        flags.HasMemLeak = true;
                    }
                }

                m_Statistics.UpdateMemorySummary(m_GroupedInstances, flags);

                UpdateInstances(false);
            }
        }

        /// <summary>
        /// Builds one InstanceEntry per id only when a filter type is given; otherwise the list
        /// starts empty. A trailing placeholder entry is appended when retrieval was partial
        /// (constructed with false) or when more instances are available (constructed with true).
        /// For 3 ids marked MoreAvailable, the result holds 4 entries, the last being the
        /// placeholder.
        /// </summary>
        private static List<InstanceEntry> CreateInstances(
            IList<TypeInstanceId> instanceIds,
            RetrievedInstances retrievedInstances,
            ComparedTypeInfo filterType,
            ReferencesOption referencesOption,
            InstanceRetriever instanceRetriever,
            ProfilerComparison profilerComparison,
            AnalysisResult analysisResult,
            NameProvider nameProvider)
        {
            List<InstanceEntry> includedInstances = new List<InstanceEntry>();
            ComparedTypeInfo individualFilterType = filterType;
            if (individualFilterType != null)
            {
                for (int i = 0; i < instanceIds.Count; i++)
                {
                    TypeInstance instance = profilerComparison.GetTypeInstance(instanceIds[i]);
                    InstanceEntry instanceEntry = CreateInstanceEntry(instance, filterType, referencesOption, instanceRetriever, profilerComparison, nameProvider);
                    includedInstances.Add(instanceEntry);
                }
            }
            if (retrievedInstances == RetrievedInstances.Partially)
            {
                includedInstances.Add(new InstanceEntry(false));
            }
            else if (retrievedInstances == RetrievedInstances.MoreAvailable)
            {
                includedInstances.Add(new InstanceEntry(true));
            }
            return includedInstances;
        }

        /// <summary>
        /// Assembles a display row from the instance plus values looked up by id through the
        /// retriever: held and reachable sizes, the analysis level and a value string. The
        /// instance's age is computed against the GC count of its runtime in the comparison.
        /// </summary>
        private static InstanceEntry CreateInstanceEntry(
            TypeInstance instance,
            ComparedTypeInfo filterType,
            ReferencesOption referencesOption,
            InstanceRetriever instanceRetriever,
            ProfilerComparison profilerComparison,
            NameProvider nameProvider)
        {
            bool isNew = instance.IsNew;

            // The reference count adds the identified root referrers to the referrers counted
            // under the chosen option; for example, 3 referrers and 1 identified root give 4.
            int refCount = instance.GetReferrersCount(referencesOption);
            refCount += instance.IdentifiedRootReferrersCount;

            AnalysisInfoLevel? analysisIssue = instanceRetriever.GetAnalysisIssue(instance.InstanceId);
            int gcCount = profilerComparison.GetGcCount(instance.Runtime);
            ManagedType managedType = instance.ManagedType;
            string valueString = null;
            // Only primitive and value types get a formatted value string; reference types keep
            // null.
            if (managedType.IsPrimitive || managedType.IsValueType)
            {
                valueString = instanceRetriever.CreateValueString(instance);
            }
            InstanceEntry instanceEntry = new InstanceEntry(nameProvider, isNew, instance.IsDisposed, instance.IsMemoryLeak,
                instance.InstanceId, valueString, instance.ManagedType, refCount,
                instance.Size, instanceRetriever.GetReachableInstances(instance.InstanceId),
                instanceRetriever.GetHeldInstances(instance.InstanceId),
                instance.GetAge(gcCount), analysisIssue,
                instance.InstanceAddress);
            // Arrays get their array usage, while GC handle pseudo types get a root kind. When the
            // comparison finds no root for the handle, the kind is built from RootFlags.Unknown.
            if (managedType.IsArray)
            {
                instanceEntry.m_arrayUsage = instance.GetArrayUsage();
            }
            else if (managedType.IsGCHandlePseudoType)
            {
                GCHandleRootReferrer handleRoot = profilerComparison.GetRootFromGCHandle(instance.InstanceId);
                RootFlags rootFlags;
                if (handleRoot != null)
                {
                    rootFlags = handleRoot.RootFlags;
                }
                else
                {
                    rootFlags = RootFlags.Unknown;
                }
                instanceEntry.m_rootKind = new RootKind(rootFlags);
            }
            return instanceEntry;
        }

        /// <summary>
        /// Returns the highest issue level recorded for the instance, or null when the map is null,
        /// has no entry or the entry is empty. For levels that compare as 1, 3 and 2, the result
        /// becomes 1, then 3, and stays 3.
        /// </summary>
        private static AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId instanceId, IDictionary<TypeInstanceId, GaltaVan.Collections.ReadOnlyList<FoundAnalysisIssue>> instanceTypeIssues)
        {
            GaltaVan.Collections.ReadOnlyList<FoundAnalysisIssue> issues;
            AnalysisInfoLevel? analysisResult = null;
            if ((instanceTypeIssues != null)
                && instanceTypeIssues.TryGetValue(instanceId, out issues))
            {
                foreach (FoundAnalysisIssue issue in issues)
                {
                    if (analysisResult == null || analysisResult < issue.Level)
                    {
                        analysisResult = issue.Level;
                    }
                }
            }
            return analysisResult;
        }

        /// <summary>
        /// After the base handling, drops both analysis maps so no stale levels from the closed
        /// session remain, then refreshes the status.
        /// </summary>
        protected internal override void OnSessionClosed()
        {
            base.OnSessionClosed();

            m_InstancesAnalysis = null;
            m_InstanceTypeAnalysis = null;

            this.UpdateStatus();
        }

        /// <summary>
        /// Cancels the reachable-sizes task while holding the lock on m_InstanceReachables, so the
        /// cancel is serialized with other code locking that dictionary. Returns true only when
        /// there was a task to stop.
        /// </summary>
        private bool StopInstanceRetrieval()
        {
            if (m_InstanceReachablesTask != null)
            {
                lock (m_InstanceReachables)
                {
                    m_InstanceReachablesTask.Cancel();
                }

                m_InstanceReachablesTask = null;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// The reachable-sizes task takes priority in the message. The held-instances text appears
        /// only when no reachable task is running; when neither task exists, the current message is
        /// left unchanged.
        /// </summary>
        private void UpdateRetrievalInfo()
        {
            if (m_InstanceReachablesTask != null)
            {
                if (!m_ShowAllInstanceReachables)
                {
                    View.InfoMessage = "Investigating reachable instances for included instances...";
                }
                else
                {
                    View.InfoMessage = "Investigating reachable instances for all instances...";
                }
            }
            else if (m_InstanceHeldTask != null)
            {
                View.InfoMessage = "Investigating held instances...";
            }
        }

        private void m_InstanceReachablesTask_ProgressChanged(
            object sender,
            ProfilerProgressChangedEventArgs e)
        {
            // Ignores events from a replaced task and ticks with nothing new. Results are applied
            // at most once per k_UpdateInterval: a tick 50 ms after the last refresh is skipped,
            // one 120 ms after is applied.
            if (m_InstanceReachablesTask == sender && m_InstanceReachablesTask.HasPendingResult)
            {
                TickCount current = TickCount.Now;
                if ((current - m_LastReachablesUpdate) >= k_UpdateInterval)
                {
                    UpdateReachableInstances();
                    m_LastReachablesUpdate = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Records completion. If fewer reachable sizes were produced than there are instances, an
        /// error message is stored and listeners are notified. This happens only when no earlier
        /// retrieval error exists, so the first error is kept; for example, 500 instances with 498
        /// sizes raise the error.
        /// </summary>
        private void OnInstanceReachablesCompleted()
        {
            m_ReachablesCompleted = true;
            if (m_InstanceReachables.Count < m_Instances.Count && m_RetrievalError == null)
            {
                m_RetrievalError = "ERROR! Failed to calculate \"Size (with children)\" for at least one instance.";
                NotifyStateChanged();
            }
        }

        private void m_InstanceHeldTask_Completed(
            object sender,
            OperationCompletedEventArgs e)
        {
            // Only a completion that produced a result clears the task, marks held instances as
            // retrieved and refreshes. The info message is refreshed in every case.
            if (e.HasResult)
            {
                m_InstanceHeldTask = null;
                m_HeldInstancesRetrieved = true;
                UpdateRetrievedInstances();
            }

            this.UpdateRetrievalInfo();
        }

        private void m_InstanceHeldTask_ProgressChanged(
            object sender,
            ProfilerProgressChangedEventArgs e)
        {
            // Same throttling as the reachable handler, using its own timestamp, so the two tasks
            // refresh independently.
            if (sender == m_InstanceHeldTask && m_InstanceHeldTask.HasPendingResult)
            {
                TickCount current = TickCount.Now;
                if ((current - this.m_LastHeldUpdate) >= k_UpdateInterval)
                {
                    UpdateRetrievedInstances();
                    this.m_LastHeldUpdate = TickCount.Now;
                }
            }
        }

        /// <summary>
        /// Copies the current per-instance analysis levels onto every displayed entry within one
        /// update batch. Entries without an entry in m_InstancesAnalysis are cleared to null, so
        /// levels from an earlier analysis do not linger. m_InstancesAnalysis must be non-null when
        /// this runs.
        /// </summary>
        private void ReflectInstanceBreakpoints()
        {
            AnalysisInfoLevel analysisIssue;

            using (UpdateHandle uh = InstancesView.BeginUpdate())
            {
                foreach (TrackedCollection<InstanceEntry> item in this.GetEntries())
                {
                    foreach (InstanceEntry entry in item)
                    {
                        if (m_InstancesAnalysis.TryGetValue(
                            entry.InstanceId,
                            out analysisIssue))
                        {
                            entry.SetAnalysisIssue(analysisIssue);
                        }
                        else
                        {
                            entry.SetAnalysisIssue(null);
                        }
                    }

                    // Change tracking is reset per collection after all of its entries have been
                    // updated.
                    item.ResetChangeTracking();
                }
            }
        }

        /// <summary>
        /// Filter notifications raised while the view is inside an update batch are ignored. This
        /// avoids a rebuild while the presenter itself is updating the view, as AnalysisCompleted
        /// does.
        /// </summary>
        private void View_FilterChanged(object sender, EventArgs e)
        {
            if (!InstancesView.IsUpdating)
            {
                UpdateInstances(true);
            }
        }

        /// <summary>
        /// Forwards function changes from both the view and the statistics as TypeInstancesChanged;
        /// nothing is raised when there are no subscribers.
        /// </summary>
        private void m_Statistics_FunctionsChanged(object sender, EventArgs e)
        {
            if (TypeInstancesChanged != null)
            {
                TypeInstancesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Command states are refreshed before the selection details so both reflect the new
        /// selection.
        /// </summary>
        private void View_SelectedInstanceChanged(object sender, EventArgs e)
        {
            UpdateCommandStates();
            this.UpdateSelection();
        }

        public override IExporter CreateExporter()
        {
            return base.CreateExporter();
        }

        /// <summary>
        /// After base disposal, stops the analysis and the reachable-size retrieval, then
        /// unsubscribes every handler attached to the view, the statistics and the global settings.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.StopInstanceAnalysis();
            this.StopInstanceRetrieval();

            View.FilterChanged -= View_FilterChanged;
            View.FunctionsChanged -= m_Statistics_FunctionsChanged;
            ((ITypeInstancesView)View).SelectedInstanceChanged -= View_SelectedInstanceChanged;

            m_Statistics.ShowArrayUsageChanged -= m_Statistics_ShowArrayUsageChanged;
            m_Statistics.FunctionsChanged -= m_Statistics_FunctionsChanged;
            ((IGlobalSettings)m_GlobalSettings).PropertyChanged -= m_GlobalSettings_PropertyChanged;
        }

        /// <summary>
        /// Creates the logger and sets the 100 ms minimum gap between progress-driven refreshes
        /// used by both progress handlers.
        /// </summary>
        static TypeInstancesPresenter()
        {
            s_Logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TypeInstancesPresenter");
            k_UpdateInterval = TimeSpan.FromMilliseconds(100d);
        }
        #endregion

        private sealed class GroupAnalysisResult
        {
        }

        /// <summary>
        /// Predicate object matching instances whose allocation call stack equals the stored one.
        /// The comparison uses the stored depth and visibility level through the session.
        /// </summary>
        private sealed class CallStackFilter
        {
            private readonly ProfilerSession m_Session;
            private readonly CallStack m_CallStack;
            private readonly int m_Depth;
            private readonly FunctionVisibilityLevel m_VisibilityLevel;

            internal CallStackFilter(ProfilerSession session, CallStack callStack, int depth, FunctionVisibilityLevel visibilityLevel)
            {
                m_Session = session;
                m_CallStack = callStack;
                m_VisibilityLevel = visibilityLevel;
                this.m_Depth = depth;
            }

            internal bool Matches(TypeInstance instance)
            {
                CallStack callStack = instance.CallStack;
                // An instance without a call stack, or a filter built without one, never matches.
                return callStack != null && m_CallStack != null && m_Session.CallStacksEquals(m_CallStack, callStack, this.m_Depth, m_VisibilityLevel);
            }
        }

        private sealed class RootPathFilter
        {
            private readonly TypeRootPathInfo m_RootPathInfo;

            internal RootPathFilter(TypeRootPathInfo rootPathInfo)
            {
                m_RootPathInfo = rootPathInfo;
            }

            /// <summary>
            /// Matches nothing when no root path info was supplied.
            /// </summary>
            internal bool Matches(TypeInstance instance)
            {
                return m_RootPathInfo != null && m_RootPathInfo.Contains(instance.InstanceId);
            }
        }

        private sealed class InstanceIdFilter
        {
            private readonly ICollection<TypeInstanceId> m_InstanceIds;

            internal InstanceIdFilter(ICollection<TypeInstanceId> instanceIds)
            {
                m_InstanceIds = instanceIds;
            }

            /// <summary>
            /// A null id collection matches nothing instead of throwing.
            /// </summary>
            internal bool Matches(TypeInstanceId instanceId)
            {
                if (m_InstanceIds == null)
                {
                    return false;
                }
                return m_InstanceIds.Contains(instanceId);
            }
        }
    }
}
