/*
 * Runs a one-shot memory analysis over a profiler comparison. Analyse takes the comparison's read
 * lock, builds the combined ignored-issue list, initializes the analysers supplied for the session
 * type, scans every instance in one pass, and then runs each kept analyser. RegisterFilter maps
 * type ids to instance lists, and only the scan fills those lists, so registrations must come
 * before it; GetFilterResult reads them back. For unmerged sessions the scan also records
 * per-instance issues and collects disposed instances, which are reported after the scan unless
 * Remove drops them first.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis
{
    internal class ComparisonAnalyser
    {
        # region Static fields

        internal static readonly object AnalysisLock = new object();

        internal static readonly ILogger log = LoggerManager.GetLogger("-GaltaVan.Profiler.Memory.Analysis.ComparisonAnalyser");

        /// <summary>
        /// OnProgress notifies at most once per interval unless forced.
        /// </summary>
        private static readonly TimeSpan ProgressInterval = TimeSpan.FromMinutes(1.0);

        internal const int MaxProcessedObjects = 10000;

        private static readonly object StaticLock = new object();

        private static readonly OpId AnalysisOpId = new OpId();

        private static readonly OpId ScanInstancesOpId = new OpId();

        private static readonly OpId DisposedInstancesOpId = new OpId();

        /// <summary>
        /// Combined with an analyser's type, this gives each analyser its own op id. Analyse
        /// registers that id and StartAnalyser starts it, so both must build it the same way.
        /// </summary>
        private static readonly OpId AnalyserOpId = new OpId();

        # endregion

        # region Instance fields

        /// <summary>
        /// A type can belong to several filters, so each type id holds every filter list registered
        /// for it. A scanned instance of that type is appended to all of them, and the scan locks
        /// each list before adding.
        /// </summary>
        private readonly Dictionary<RuntimeTypeId, List<List<TypeInstanceId>>> _typeInstanceLists = new Dictionary<RuntimeTypeId, List<List<TypeInstanceId>>>();

        /// <summary>
        /// Filled by the unmerged-session scan and reported after it; Remove can take entries out
        /// before reporting.
        /// </summary>
        private readonly HashSet<TypeInstanceId> _disposedInstances = new HashSet<TypeInstanceId>();

        /// <summary>
        /// Each filter's list is the same List object stored under its types in _typeInstanceLists.
        /// Keys use the dictionary's default equality, and registering the same filter twice throws
        /// from Dictionary.Add.
        /// </summary>
        private readonly Dictionary<object, List<TypeInstanceId>> _filterResults = new Dictionary<object, List<TypeInstanceId>>();

        private readonly IList<ComparedFilterInfo> _comparedFilterInfos;

        /// <summary>
        /// A shallow copy of the caller's array, or an empty array when none was given.
        /// </summary>
        private readonly IgnoredIssuesCollection[] _ignoredIssues;

        private readonly ProfilerComparison _comparison;

        /// <summary>
        /// Starting at MinValue makes the first OnProgress call notify even when it is not forced.
        /// </summary>
        private DateTime _lastProgressTime = DateTime.MinValue;

        private readonly AnalysisSettings _settings;

        private bool _onlyNewIssues;


        /// <summary>
        /// Set at the start of Analyse, so even a run that failed cannot be repeated.
        /// </summary>
        private bool _isUsed;

        /// <summary>
        /// Holds only the analysers whose Initialize returned true. It stays null without a primary
        /// session, so the finally block has nothing to dispose.
        /// </summary>
        private IList<IssueAnalyser> _analysers;

        private OpInfoToken _progressToken;

        private AnalysisResult _results;

        private ProfilerSession _primarySession;

        private ProfiledProcess _primaryProcess;

        private TypeNameCache _typeNameCache; 

        # endregion

        # region Constructors

        /// <summary>
        /// Registers the instance issues that the scan itself reports.
        /// </summary>
        static ComparisonAnalyser()
        {
            // Done in the static constructor, so these issue definitions are registered before any
            // instance of this class runs.
            AnalysisIssueManager.RegisterIssue(new PinnedHeapInstancesIssue());
            AnalysisIssueManager.RegisterIssue(new LargeInstancesIssue());
            AnalysisIssueManager.RegisterIssue(new DisposedInstancesIssue());
            AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.Pinned, AnalysisInfoLevel.Information, 50, new CountedText("Pinned instance", "Pinned instances"),
                null, null, new AnalysisIssueDescription("This instance is pinned.", false), true));
            AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.FixedValueType, AnalysisInfoLevel.Information, 50, new CountedText("Fixed value type instance", "Fixed value type instances"),
                null, null, new AnalysisIssueDescription("This instance is the boxed value of a static value type field, and is pinned by the runtime.", false), true));
            AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.MemoryLeak, AnalysisInfoLevel.SeriousWarning, 100, new CountedText("Memory leak", "Memory leaks"),
                null, null, new AnalysisIssueDescription("This instance has failed a memory leak assertion.", false), true));
        }

        internal ComparisonAnalyser(
            ProfilerComparison comparison,
            IList<ComparedFilterInfo> comparedFilterInfos,
            AnalysisResult analysisResults,
            AnalysisSettings settings,
            IgnoredIssuesCollection[] ignoredIssues,
            OpInfoToken progressToken)
        {
            this._comparison = comparison;
            
            // A null settings object is replaced by defaults, and OnlyNewIssues is read once here.
            this._settings = settings ?? new AnalysisSettings();
            this._onlyNewIssues = this._settings.OnlyNewIssues;
            this._ignoredIssues =
                ignoredIssues != null ?
                (IgnoredIssuesCollection[])ignoredIssues.Clone() : ArrayUtilities<IgnoredIssuesCollection>.Empty;

            this._results = analysisResults;

            // Supplied results are reused and added to, so they must belong to this comparison.
            // When they are null, Analyse creates a fresh result.
            if(this._results != null)
            {
                if(this._results.Comparison != this._comparison)
                {
                    throw new ArgumentException("Comparison in AnalysisResult does not match comparison argument");
                }
            }

            this._comparedFilterInfos = comparedFilterInfos;
            this._progressToken = progressToken;
        }

        # endregion

        #region Properties

        internal IList<ComparedFilterInfo> ComparedFilterInfos
        {
            get { return this._comparedFilterInfos; }
        }

        internal ProfilerComparison Comparison
        {
            get { return this._comparison; }
        }

        internal OpInfoToken ProgressToken
        {
            get { return this._progressToken; }
        }

        internal AnalysisResult Results
        {
            get { return this._results; }
        }

        internal AnalysisSettings Settings
        {
            get { return this._settings; }
        }

        internal bool OnlyNew
        {
            get { return this._onlyNewIssues; }
        }

        #endregion

        #region Methods

        internal AnalysisResult Analyse(
            AnalyserProfilerSessionType sessionType)
        {
            // A second call throws, because the filter lists, disposed set and analysers are not
            // reset between runs.
            if(this._isUsed)
                throw new InvalidOperationException("A ComparisonAnalyser can only be used once");

            this._isUsed = true;

            // The read lock and the UpdateRegion are held across the scan and every analyser run.
            // UpdateRegion.End is paired in the finally block.
            using (AcquiredSlimReadLock l = this._comparison.EnterRead())
            {
                UpdateRegion.Begin();

                try
                {
                    this.CheckCancelled();

                    this._primarySession = this._comparison.PrimarySession;
                    this._primaryProcess = this._comparison.PrimaryProcess;
                    this._typeNameCache = this._primaryProcess.GetTypeNameCache();

                    // Counts the ignored-issue collections: two from the comparison, one more for
                    // a primary session, plus the caller's. For example, with a primary session
                    // and two caller collections this gives 5, filled in the order comparison,
                    // default, session, caller's.
                    int l2 = 2;

                    if(this._primarySession != null)
                        l2++;

                    if(this._results == null)
                        this._results = new AnalysisResult(this._comparison);

                    this._results.SetOnlyNewIssues(
                        this._onlyNewIssues);

                    l2 += this._ignoredIssues.Length;

                    IgnoredIssuesCollection[] ignored = new IgnoredIssuesCollection[l2];
                    int pos = 0;

                    ignored[pos++] = this._comparison.ComparisonIgnoredIssues.IgnoredIssues;
                    ignored[pos++] = this._comparison.ComparisonIgnoredIssues.DefaultIgnoredIssues;

                    if(this._primarySession != null)
                        ignored[pos++] = this._primarySession.IgnoredIssues;

                    foreach (IgnoredIssuesCollection ignoredIssuesCollection in this._ignoredIssues)
                        ignored[pos++] = ignoredIssuesCollection;

                    this._results.SetIgnoredIssues(
                        ignored,
                        this._settings.IgnoreRuntimeIssues);

                    // Without a primary session no scan or analyser runs, and the result only gets
                    // its ignored issues and only-new flag.
                    if(this._primarySession != null)
                    {
                        this._analysers = new List<IssueAnalyser>();

                        // The scan and, for unmerged sessions, the disposed step are added as
                        // child ops here. The later StartProgressStep calls use these same op ids.
                        this._progressToken.AddChildOp(ScanInstancesOpId);

                        if(sessionType == AnalyserProfilerSessionType.Unmerged)
                        {
                            this._progressToken.AddChildOp(DisposedInstancesOpId);
                        }

                        this.StartProgressStep(null, "Initializing analyzers", false);

                        foreach(IssueAnalyser analyser in AnalysisIssueManager.GetAnalysers(sessionType))
                        {
                            // Tells each analyser whether the results already mark its type as
                            // finished for the primary process. Only analysers that return true
                            // are kept and given a child op.
                            if(analyser.Initialize(
                                this,
                                this._results.IsAnalyserFinished(
                                    analyser.GetType(),
                                    this._primaryProcess)))
                            {
                                this._analysers.Add(analyser);
                                this._progressToken.AddChildOp(
                                    new OpId(
                                        AnalyserOpId,
                                        analyser.GetType()));
                            }
                        }


                        this.CheckCancelled();

                        OpInfoToken scanToken =
                            this.StartProgressStep(ScanInstancesOpId, "Scanning instances", false);
                        
                        // Runs after every analyser has been initialized, so filters registered
                        // during Initialize are filled by this single pass.
                        this.AnalyseInstances(
                            sessionType,
                            scanToken);

                        if(sessionType == AnalyserProfilerSessionType.Unmerged)
                        {
                            log.Info("Running internal analyzers");

                            this.CheckCancelled();

                            // Must follow the scan, which is what fills _disposedInstances.
                            this.StartProgressStep(DisposedInstancesOpId, "Analyzing disposed instances", false);

                            this.AnalyseDisposedInstances();
                        }

                        log.Info("Running analyzers");

                        foreach(IssueAnalyser analyser in this._analysers)
                        {
                            this.CheckCancelled();

                            // The token is assigned before Analyse so that the analyser can report
                            // progress under its own op.
                            analyser.OpToken = this.StartAnalyser(analyser);

                            // An analyser is marked complete only when Analyse returns normally.
                            // On failure the exception goes to ExceptionManager after a
                            // cancellation check, and the loop continues unless either call
                            // throws.
                            try
                            {
                                analyser.Analyse();
                                this._results.CompleteAnalyser(analyser.GetType(), analyser.Process);
                            }
                            catch(Exception ex)
                            {
                                this.CheckCancelled();
                                ExceptionManager.UnexpectedException(ex);
                            }
                        }

                        this.CheckCancelled();
                    }

                    log.Info("Analysis finished");

                    return this._results;
                }
                finally
                {
                    // Runs on success, failure or cancellation. _results can still be null if the
                    // failure came before it was created.
                    if(this._results != null)
                        this._results.OnAnalysisEnded();

                    if(this._analysers != null)
                    {
                        foreach(IssueAnalyser analyser in this._analysers)
                            analyser.Dispose();
                    }

                    UpdateRegion.End();
                }
            }
        }

        internal void CheckCancelled()
        {
            this._progressToken.CheckCancelled();
        }

        /// <summary>
        /// Returns the live list that the scan filled, not a copy. A filter that was never
        /// registered, or was registered with no types, gets an empty array.
        /// </summary>
        internal ICollection<TypeInstanceId> GetFilterResult(object filter)
        {
            List<TypeInstanceId> instanceIds;

            if(this._filterResults.TryGetValue(filter, out instanceIds))
                return instanceIds;

            return ArrayUtilities<TypeInstanceId>.Empty;
        }

        /// <summary>
        /// For example, if the last notification was at 10:00:00, an unforced call at 10:00:30 does
        /// nothing, while one at 10:01:00 notifies and resets the time.
        /// </summary>
        internal void OnProgress(bool forceNotify)
        {
            if(forceNotify || (DateTime.UtcNow - this._lastProgressTime) >= ProgressInterval)
            {
                EventInvoker eventInvoker = this.Comparison.EventInvoker;

                this._lastProgressTime = DateTime.UtcNow;
                this.Results.OnProgress(
                    eventInvoker);
            }
        }

        /// <summary>
        /// Adds nothing when runtimeTypes is null or empty. Types whose runtime the comparison's
        /// execution context filter excludes are skipped, along with their subclasses. Subclasses
        /// come from _primaryProcess, which is only set inside Analyse, so calls with
        /// includeSubclasses must come after Analyse has started and before the scan.
        /// </summary>
        internal void RegisterFilter(
            object filter,
            ICollection<RuntimeType> runtimeTypes,
            bool includeSubclasses)
        {
            if(runtimeTypes != null && runtimeTypes.Count > 0)
            {
                List<TypeInstanceId> instanceIds = new List<TypeInstanceId>();
                this._filterResults.Add(filter, instanceIds);

                ManagedExecutionContextFilter executionContextFilter =
                    this._comparison.ExecutionContextFilter;

                foreach(RuntimeType type in runtimeTypes)
                {
                    if(executionContextFilter.IsIncluded(
                        type.Runtime))
                    {
                        this.RegisterType(type, instanceIds);

                        if(includeSubclasses)
                        {
                            RuntimeType[] subclasses =
                                this._primaryProcess.GetSubClasses(
                                    type);

                            foreach(RuntimeType subclass in subclasses)
                            {
                                this.RegisterType(
                                    subclass,
                                    instanceIds);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the per-type entry on first use, then appends the filter's list so the scan adds
        /// this type's instances to it.
        /// </summary>
        private void RegisterType(RuntimeType type, List<TypeInstanceId> instanceIds)
        {
            List<List<TypeInstanceId>> instanceIds2;

            if(!this._typeInstanceLists.TryGetValue(type.TypeId, out instanceIds2))
            {
                instanceIds2 = new List<List<TypeInstanceId>>();
                this._typeInstanceLists.Add(type.TypeId, instanceIds2);
            }

            instanceIds2.Add(instanceIds);
        }

        /// <summary>
        /// Drops an instance from the disposed set; if this happens before AnalyseDisposedInstances
        /// runs, no disposed-instance issue is reported for it.
        /// </summary>
        internal void Remove(TypeInstanceId instanceId)
        {
            this._disposedInstances.Remove(instanceId);
        }

        internal OpInfoToken StartProgressStep(OpId opId, string opName, bool notify)
        {
            log.Debug(opName);
            // The op name is logged at debug level before the child op starts.
            return this._progressToken.StartChildOp(opId, opName, notify);
        }

        private OpInfoToken StartAnalyser(IssueAnalyser analyser)
        {
            // Uses the same op id that Analyse registered for this analyser type, with the
            // analyser's Description as the op name.
            return this.ProgressToken.StartChildOp(new OpId(AnalyserOpId, analyser.GetType()), analyser.Description, false);
        }

        private void AnalyseDisposedInstances()
        {
            // Adds one DisposedInstance issue per instance still in the set after the scan and any
            // Remove calls.
            foreach(TypeInstanceId instanceId in this._disposedInstances)
                this._results.AddInstanceIssue(
                    InstanceIssueIds.DisposedInstance,
                    instanceId);
        }

        private void AnalyseInstances(
            AnalyserProfilerSessionType sessionType,
            OpInfoToken token)
        {
            Dictionary<uint, List<TypeInstanceId>> backRefInstanceIds = new Dictionary<uint, List<TypeInstanceId>>();
            ProfilerComparison comparison = this._comparison;
            ManagedExecutionContextFilter executionContextFilter =
                comparison.ExecutionContextFilter;
            ProfiledProcess primaryProcess =
                comparison.PrimaryProcess;
            TypeInspectorEngine typeInspector =
                comparison.TypeInspector;

            try
            {
                TypeInstanceFilterSelector selector =
                    new TypeInstanceFilterSelector(
                        comparison);

                // The callback runs once per instance record, and its null return carries no
                // result.
                selector.PerformActionIf<object>(
                    null,
                    true,
                    false,
                    false,
                    null,
                    (processRecord, userState) =>
                    {
                        TypeInstanceId instanceId = new TypeInstanceId(processRecord.TypeInstanceId);
                        List<List<TypeInstanceId>> instanceIds;

                        // Instances of types that no filter registered are not added to any list.
                        if(this._typeInstanceLists.TryGetValue(processRecord.TypeId, out instanceIds))
                        {
                            foreach(List<TypeInstanceId> list in instanceIds)
                            {
                                lock(list)
                                {
                                    list.Add(instanceId);
                                }
                            }
                        }

                        // Per-instance issues and disposed tracking apply only to unmerged
                        // sessions.
                        if(sessionType == AnalyserProfilerSessionType.Unmerged)
                        {
                            InstanceState state = processRecord.State;

                            if ((state & InstanceState.MemoryLeak) != 0)
                            {
                                this._results.AddInstanceIssue(
                                    InstanceIssueIds.MemoryLeak,
                                    instanceId,
                                    new MemoryLeakInstanceIssueLink(instanceId));
                            }


                            bool isFixedValueType = false;

                            // The instance counts as a fixed value type if any of its root
                            // referrers is a static root whose field is a fixed value type field.
                            // The search stops at the first match.
                            var rootReferrers = 
                                this.Comparison.PrimaryInstances.GetRootReferrers(processRecord.TypeInstanceId);

                            if(rootReferrers.Count > 0)
                            {
                                for (int i = 0; i < rootReferrers.Count; i++)
                                {
                                    StaticRootReferrer staticRootReferrer = rootReferrers[i] as StaticRootReferrer;

                                    if (staticRootReferrer != null && staticRootReferrer.Field.IsFixedValueTypeField)
                                    {
                                        isFixedValueType = true;
                                        break;
                                    }
                                }
                            }

                            // A fixed value type instance is reported as that issue instead of as
                            // pinned, never as both. The large, pinned heap, disposed and
                            // resurrected checks are independent of this choice.
                            if (isFixedValueType)
                            {
                                this._results.AddInstanceIssue(
                                    InstanceIssueIds.FixedValueType,
                                    instanceId);
                            }
                            else if ((state & InstanceState.Pinned) != 0)
                            {
                                this._results.AddInstanceIssue(
                                    InstanceIssueIds.Pinned,
                                    instanceId);
                            }

                            if (comparison.IsLargeInstance(state))
                            {
                                this._results.AddInstanceIssue(
                                    InstanceIssueIds.Large,
                                    instanceId);
                            }

                            if ((state & InstanceState.PinnedHeap) != 0)
                            {
                                this._results.AddInstanceIssue(
                                    InstanceIssueIds.PinnedHeap,
                                    instanceId);
                            }

                            if ((state & InstanceState.Disposed) != 0)
                            {
                                // The set is locked here, as the filter lists are.
                                lock(this._disposedInstances)
                                {
                                    this._disposedInstances.Add(instanceId);
                                }
                            }

                            if ((state & InstanceState.Resurrected) != 0)
                            {
                                this._results.AddInstanceIssue(
                                    InstanceIssueIds.ResurrectedInstance,
                                    instanceId);
                            }
                        }

                        return null;
                    },
                    null,
                    token);
            }
            catch(Exception)
            {
                // A cancellation check runs before the rethrow, so a cancelled run can surface as
                // a cancellation. Otherwise the original exception is rethrown unchanged.
                this.CheckCancelled();
                throw;
            }
        }

        #endregion
    }
}
