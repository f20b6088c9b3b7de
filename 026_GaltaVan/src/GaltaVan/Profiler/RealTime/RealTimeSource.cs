/*
 * Exposes the real-time data of one profiler session: it resolves a session either by loading the
 * one named in its RealTimeSourceReference or, when the reference names none, by following the
 * primary session of a ProfilerComparison. It then builds one RealTimeProcessSource for each
 * profiled process that passes the execution context filter. The Comparison and Session setters
 * rewire event subscriptions, take and release session references and rebuild the process list,
 * all inside a BeginChange/EndChange batch so that nested changes raise SourceChanged once, when
 * the outermost batch ends. Perf counter updates are queued on a ThrottledUpdater, and a pending
 * flag under a lock makes a burst of updates collapse into one queued action. OnReleased clears
 * the comparison, the session and the reference, which unsubscribes handlers and disposes the
 * process sources.
 */
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Services;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.RealTime
{
    public class RealTimeSource : RefCountedObservable
    {
        /// <summary>
        /// Null when the constructor gets no scheduler; then ScheduleRealTimeDataUpdate does
        /// nothing and the perf counter series are never updated from here.
        /// </summary>
        private readonly ThrottledUpdater updateScheduler;

        /// <summary>
        /// Delegate built once in the constructor, so every queue request passes the same instance
        /// to the scheduler.
        /// </summary>
        private readonly Action updateAction;

        private ProfilerComparison comparison;

        /// <summary>
        /// Primary session of the comparison, captured in the constructor only when the reference
        /// names no session; ResolveFromComparison follows the comparison only while its primary
        /// session is still this one.
        /// </summary>
        private ProfilerSession comparisonSession;

        private ProfilerSession resolvedSession;

        private PerfCounters.PerfCountersRealTimeData perfCounters;

        private RealTime.Series.PerfCounterSeriesProvider perfCounterSeriesProvider;

        /// <summary>
        /// Nesting depth of BeginChange/EndChange batches; SourceChanged is deferred while it is
        /// above zero.
        /// </summary>
        private int changeCount;

        /// <summary>
        /// Set when something changed inside a batch; EndChange raises SourceChanged and clears it
        /// when the depth returns to zero.
        /// </summary>
        private bool changed;

        /// <summary>
        /// True from the moment an update is queued until UpdateRealTimeData runs, so further
        /// RealTimeDataUpdated events do not queue more actions.
        /// </summary>
        private bool hasPendingChanges;

        private ManagedExecutionContextFilter executionContextFilter;

        /// <summary>
        /// Number of loads in flight; IsLoading is true while it is above zero.
        /// </summary>
        private int loadCount;

        private ReadOnlyCollection<RealTimeProcessSource> processSources = ArrayUtilities<RealTimeProcessSource>.EmptyCollection;

        private RealTime.Series.RealTimeSeriesCache seriesCache = new RealTime.Series.RealTimeSeriesCache();

        /// <summary>
        /// Guards hasPendingChanges and the series provider update between the event thread and the
        /// scheduler's action; recursion is allowed so a thread already holding the lock can enter
        /// it again.
        /// </summary>
        private ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Gets any reason why the source couldn't be resolved.
        /// </summary>
        public string LastResolveError { get; private set; } = string.Empty;

        /// <summary>
        /// Requires a reference, but attaches a comparison only when the reference names no
        /// session, because only then is the source resolved from the comparison. comparisonSession
        /// is set first because, when a comparison is given, assigning Comparison already runs
        /// ResolveFromComparison, which compares against it, so the source may be resolved before
        /// the constructor returns.
        /// </summary>
        public RealTimeSource(
            RealTimeSourceReference sourceReference,
            ProfilerComparison comparison,
            ThrottledUpdater updateScheduler)
        {
            ArgumentChecker.NotNull(sourceReference, nameof(sourceReference));

            if(updateScheduler != null)
            {
                this.updateScheduler = updateScheduler;
                this.updateAction = this.UpdateRealTimeData;
            }
            this.SourceReference = sourceReference;
            if(sourceReference.Session == null)
            {
                this.comparisonSession = comparison?.PrimarySession;
                this.Comparison = comparison;
            }
        }

        public event EventHandler SourceChanged;
        public event EventHandler TimeOffsetsChanged;

        /// <summary>
        /// Swapping the comparison moves the three change subscriptions to the new one and
        /// re-resolves; the batch opened with BeginChange(true) makes the swap itself raise
        /// SourceChanged once at the end, even when resolution changes nothing.
        /// </summary>
        ProfilerComparison Comparison
        {
            get
            {
                return this.comparison;
            }
            set
            {
                if(this.comparison != value)
                {
                    this.BeginChange(true);
                    try
                    {
                        if(this.comparison != null)
                        {
                            this.comparison.ExecutionContextFilterChanged -= this.ComparisonChanged;
                            this.comparison.PrimaryProcessChanged -= this.ComparisonChanged;
                            this.comparison.PrimarySessionChanged -= this.ComparisonChanged;
                        }
                        this.comparison = value;

                        if(this.comparison != null)
                        {
                            this.comparison.ExecutionContextFilterChanged += this.ComparisonChanged;
                            this.comparison.PrimaryProcessChanged += this.ComparisonChanged;
                            this.comparison.PrimarySessionChanged += this.ComparisonChanged;
                        }
                        this.ResolveFromComparison();
                    }
                    finally
                    {
                        this.EndChange();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a change batch; passing true records that the batch already counts as a change.
        /// </summary>
        private void BeginChange(bool hasChange)
        {
            this.changeCount++;
            if (hasChange) this.changed = true;
        }

        /// <summary>
        /// Raises SourceChanged at once outside a batch; inside a batch it only marks the batch as
        /// changed, so that EndChange raises the event later.
        /// </summary>
        private void NotifyChange()
        {
            if (this.changeCount == 0)
            {
                this.SourceChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                this.changed = true;
            }
        }

        private void NotifyTimeOffsetsChanged()
        {
            this.TimeOffsetsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes a batch. For example, the Session setter opens depth 1 and UpdateProcesses opens
        /// depth 2, whose ProcessSources setter marks a change; the inner EndChange drops to 1 and
        /// raises nothing, and the outer one drops to 0 and raises SourceChanged once.
        /// </summary>
        private void EndChange()
        {
            this.changeCount--;
            if (this.changeCount == 0 && this.changed)
            {
                this.changed = false;
                this.SourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ComparisonChanged(object sender, EventArgs e)
        {
            ResolveFromComparison();
        }

        /// <summary>
        /// The old session is unsubscribed before Release, so no handler stays attached to a
        /// session this source no longer holds. The new session gets AddRef, so the source keeps
        /// its own reference no matter who supplied the session.
        /// </summary>
        public ProfilerSession Session
        {
            get
            {
                return this.resolvedSession;
            }
            private set
            {
                if(this.resolvedSession != value)
                {
                    this.BeginChange(true);
                    try
                    {
                        if(this.resolvedSession is ActiveSession activeSession)
                        {
                            activeSession.ProcessesChanged -= this.ActiveSession_ProcessesChanged;
                            activeSession.RuntimesChanged -= this.ActiveSession_RuntimesChanged;
                            activeSession.SessionFile.SnapshotsChanged -= this.SessionFile_SnapshotsChanged;
                        }

                        this.resolvedSession?.Release();
                        this.resolvedSession = value;
                        this.resolvedSession?.AddRef();

                        if(this.resolvedSession is ActiveSession newActiveSession)
                        {
                            newActiveSession.ProcessesChanged += this.ActiveSession_ProcessesChanged;
                            newActiveSession.RuntimesChanged += this.ActiveSession_RuntimesChanged;
                            newActiveSession.SessionFile.SnapshotsChanged += this.SessionFile_SnapshotsChanged;
                        }

                        // The series cache is emptied on every session switch, including a switch
                        // to null.
                        this.seriesCache.Clear();

                        // Update real time data in case it has changed...
                        this.PerfCounters = this.resolvedSession?.RealTimeData?.PerfCountersRealTimeData;

                        // Rebuilds the process sources for the new session; when the session is
                        // null the list becomes empty, which disposes every old process source.
                        this.UpdateProcesses();
                        this.NotifyTimeOffsetsChanged();
                    }
                    finally
                    {
                        this.EndChange();
                    }
                }
            }
        }

        public RealTimeSourceReference SourceReference { get; private set; }


        /// <summary>
        /// The collection is only ever replaced as a whole, never changed in place, so a reference
        /// comparison is enough to detect a change.
        /// </summary>
        public ReadOnlyCollection<RealTimeProcessSource> ProcessSources
        {
            get
            {
                return this.processSources;
            }
            private set
            {
                if(this.processSources != value)
                {
                    this.processSources = value;
                    this.RaisePropertyChanged(nameof(ProcessSources));
                    this.NotifyChange();
                }
            }
        }

        internal RealTimeSeriesCache SeriesCache { get => this.seriesCache; }

        /// <summary>
        /// AvailableBuffersChanged and CollectedCountersChanged share one handler, so both surface
        /// as a source change. A new series provider is created for each new data object, and an
        /// update is queued right away to fill it.
        /// </summary>
        public PerfCounters.PerfCountersRealTimeData PerfCounters
        {
            get
            {
                return this.perfCounters;
            }
            private set
            {
                if(this.perfCounters != value)
                {
                    if(this.perfCounters != null)
                    {
                        this.perfCounters.RealTimeDataUpdated -= this.PerfCounters_RealTimeDataUpdated;
                        this.perfCounters.CollectedCountersChanged -= this.PerfCounters_CollectedCountersChanged;
                        this.perfCounters.AvailableBuffersChanged -= this.PerfCounters_CollectedCountersChanged;
                    }
                    this.perfCounters = value;

                    if(this.perfCounters != null)
                    {
                        this.perfCounters.RealTimeDataUpdated += this.PerfCounters_RealTimeDataUpdated;
                        this.perfCounters.CollectedCountersChanged += this.PerfCounters_CollectedCountersChanged;
                        this.perfCounters.AvailableBuffersChanged += this.PerfCounters_CollectedCountersChanged;
                        this.perfCounterSeriesProvider = new RealTime.Series.PerfCounterSeriesProvider(this.perfCounters);
                        this.ScheduleRealTimeDataUpdate();
                    }
                    else
                    {
                        this.perfCounterSeriesProvider = null;
                    }
                }
            }
        }

        private void PerfCounters_CollectedCountersChanged(object sender, EventArgs e)
        {
            this.NotifyChange();
        }

        private void PerfCounters_RealTimeDataUpdated(object sender, EventArgs e)
        {
            this.ScheduleRealTimeDataUpdate();
        }

        internal RealTime.Series.PerfCounterSeriesProvider PerfCounterSeriesProvider { get => this.perfCounterSeriesProvider; }

        /// <summary>
        /// Queues at most one update at a time: the check and the flag set happen under the write
        /// lock, while QueueAction runs after the lock is released. Nothing is queued without a
        /// scheduler, without perf counters, or once HasReference is false.
        /// </summary>
        private void ScheduleRealTimeDataUpdate()
        {
            if(this.updateScheduler != null)
            {
                bool shouldSchedule = false;
                using (var rLock = this.rwLock.EnterWrite())
                {
                    if(this.HasReference && this.perfCounters != null && !this.hasPendingChanges)
                    {
                        shouldSchedule = true;
                        this.hasPendingChanges = true;
                    }
                }

                if(shouldSchedule)
                {
                    this.updateScheduler.QueueAction(this.updateAction);
                }
            }
        }
        
        /// <summary>
        /// Runs from the scheduler. The pending flag is cleared even when HasReference is false and
        /// no update happens, so a later request can queue again.
        /// </summary>
        private void UpdateRealTimeData()
        {
            using (var rLock = this.rwLock.EnterWrite())
            {
                if(this.HasReference)
                {
                    // The provider is null when PerfCounters was cleared after the update was
                    // queued.
                    this.perfCounterSeriesProvider?.Update();
                }

                this.hasPendingChanges = false;
            }
        }

        /// <summary>
        /// Every resolve path sets this before Session, so the UpdateProcesses run from the Session
        /// setter already filters with the new value.
        /// </summary>
        public ManagedExecutionContextFilter ExecutionContextFilter
        {
            get => this.executionContextFilter;
            private set
            {
                if (this.executionContextFilter != value)
                {
                    this.executionContextFilter = value;
                    this.RaisePropertyChanged(nameof(ExecutionContextFilter));
                    this.NotifyChange();
                }
            }
        }

        public bool IsResolved { get => this.resolvedSession != null; }

        public bool IsLoading => this.loadCount > 0;

        /// <summary>
        /// Raises the IsLoading change only on the transition from 0 to 1; overlapping loads raise
        /// nothing more.
        /// </summary>
        private void BeginLoad()
        {
            this.loadCount++;
            if (this.loadCount == 1) RaisePropertyChanged(nameof(IsLoading));
        }

        /// <summary>
        /// Raises the change only when the last overlapping load finishes.
        /// </summary>
        private void EndLoad()
        {
            this.loadCount--;
            if (this.loadCount == 0) RaisePropertyChanged(nameof(IsLoading));
        }

        /// <summary>
        /// Returns true when a session is already resolved, for instance from the comparison, and
        /// false when the reference names no session. Otherwise it loads the named session. After
        /// the await it applies the result only if the operation was not cancelled and no other
        /// call resolved the source in the meantime; in both of those cases it returns false.
        /// </summary>
        public async Task<bool> ResolveAsync(ISessionFileManager sessionFileManager, ProfilerComparison comparison, OpInfoToken opInfo)
        {
            // For a reference that names a session, ResolveFromComparison ignores the comparison,
            // so here this assignment only subscribes to its events.
            this.Comparison = comparison;

            if (this.resolvedSession == null)
            {
                if (this.SourceReference.Session != null)
                { 
                    ProfilerSession session = null;
                    this.BeginLoad();
                    try
                    {
                        session = await sessionFileManager.LoadSessionAsync(this.SourceReference.Session, opInfo);

                        if (!opInfo.IsCancelled && this.resolvedSession == null)
                        {
                            this.LastResolveError = string.Empty;

                            this.ExecutionContextFilter = this.SourceReference.Filter.Resolve(session, false);

                            this.Session = session;
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A cancelled load leaves LastResolveError unchanged.
                        if (!opInfo.IsCancelled)
                        {
                            this.LastResolveError = ex.Message;
                        }

                        // Non-fatal errors are swallowed and reported through LastResolveError and
                        // a false result; fatal ones propagate.
                        if (ExceptionManager.IsFatalException(ex))
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        this.EndLoad();
                        // Drops the loaded reference in every case; when the session was applied,
                        // the Session setter has already taken its own reference with AddRef.
                        session?.Release();
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Synchronous counterpart of ResolveAsync that only uses a session the manager can look up
        /// directly, without loading. A miss returns false and leaves LastResolveError untouched.
        /// </summary>
        public bool QuickResolve(ISessionFileManager sessionFileManager, ProfilerComparison comparison)
        {
            this.Comparison = comparison;

            if (this.resolvedSession == null)
            {
                if (this.SourceReference.Session != null)
                {
                    var session = sessionFileManager.LookupSession(this.SourceReference.Session);
                    if (session != null)
                    {
                        try
                        {
                            this.LastResolveError = string.Empty;

                            this.ExecutionContextFilter = this.SourceReference.Filter.Resolve(session, false);
                            this.Session = session;
                            return true;
                        }
                        finally
                        {
                            // The lookup's reference is released here, while the Session setter
                            // holds its own.
                            session.Release();
                        }
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Acts only for a reference without a session. While the comparison's primary session is
        /// still the one captured at construction, it applies that session and a filter: the
        /// reference's own filter resolved against the session, or else the comparison's filter.
        /// Once the primary session differs, the source is cleared to no session and an empty
        /// filter.
        /// </summary>
        private void ResolveFromComparison()
        {
            this.BeginChange(false);
            try
            {
                if(this.comparison != null && this.SourceReference != null && this.SourceReference.Session == null )
                {
                    if(this.comparison != null && this.Comparison.PrimarySession == this.comparisonSession)
                    {
                        ManagedExecutionContextFilter filter;
                        if (this.SourceReference.Filter == null)
                        {
                            filter = this.comparison.ExecutionContextFilter;
                        }
                        else
                        {
                            filter = this.SourceReference.Filter.Resolve(this.comparisonSession, false);
                        }

                        // Nothing is set when neither the session nor the filter changed, so a
                        // comparison event with no real change raises no SourceChanged from this
                        // batch, which was opened with BeginChange(false).
                        if (this.Session != this.comparisonSession || this.ExecutionContextFilter != filter)
                        {
                            this.ExecutionContextFilter = filter;

                            this.Session = this.comparisonSession;
                            // This call is needed when only the filter changed: the Session setter
                            // then does nothing, yet the processes must be refiltered. The return
                            // still runs the finally block and closes the batch.
                            this.UpdateProcesses();
                            return;
                        }
                    }
                    else
                    {
                        this.ExecutionContextFilter = ManagedExecutionContextFilter.Empty;
                        this.Session = null;
                    }
                }
            }
            finally
            {
                this.EndChange();
            }
        }

        private void ActiveSession_ProcessesChanged(object sender, EventArgs e)
        {
            var activeSession = (ActiveSession)sender;
            this.UpdateProcesses();
        }

        private void ActiveSession_RuntimesChanged(object sender, EventArgs e)
        {
            var activeSession = (ActiveSession)sender;
            this.UpdateProcesses();
        }

        /// <summary>
        /// Rebuilds the process source list from the resolved session's profiled processes that
        /// pass the filter and have real-time data. An existing source for a process is reused, so
        /// its subscriptions and state survive, and only its filter is updated.
        /// </summary>
        private void UpdateProcesses()
        {
            this.BeginChange(false);
            try
            {
                List<RealTimeProcessSource> processSourceList = new List<RealTimeProcessSource>();
                List<RealTimeDataBase> realTimeDataBases = new List<RealTimeDataBase>();

                if (this.resolvedSession != null)
                {
                    foreach (var process in this.resolvedSession.GetProfiledProcesses())
                    {
                        if (this.ExecutionContextFilter.IsIncluded(process))
                        {
                            var processData = process.RealTimeData;
                            if (processData != null)
                            {
                                // Reads the process data under its read lock, so the data cannot
                                // change while the source is built.
                                using (processData.EnterRead())
                                {
                                    // Linear search over the current list, matching by process
                                    // reference.
                                    var processSource = this.processSources.FirstOrDefault(ps => ps.Process == process);

                                    if (processSource == null)
                                    {
                                        processSource = new RealTimeProcessSource(
                                            process,
                                            this.ExecutionContextFilter, 
                                            this.updateScheduler);
                                        processSource.AvailableSeriesChanged += this.ProcessSource_AvailableSeriesChanged;

                                        // Comment events are hooked only when the process source
                                        // has process data, and they are unhooked under the same
                                        // check on removal.
                                        if(processSource.ProcessRealTimeData != null)
                                        {
                                            processSource.ProcessRealTimeData.RealTimeCommentAdded += this.ProcessRealTimeData_RealTimeCommentAdded;
                                        }
                                    }
                                    else
                                    {
                                        processSource.ExecutionContextFilter = this.ExecutionContextFilter;
                                    }
                                    processSourceList.Add(processSource);

                                    foreach (var runtime in process.GetAllRuntimes())
                                    {
                                        realTimeDataBases.Add(processData.GetRuntimeData(runtime));
                                    }
                                    if (processData.ResourceRealTimeData != null)
                                    {
                                        realTimeDataBases.Add(processData.ResourceRealTimeData);
                                    }
                                }
                            }
                        }
                    }
                }

                // The list is replaced only when its contents differ, so an unchanged rebuild
                // raises neither PropertyChanged nor a source change.
                if (!this.processSources.ReadOnlyListEquals(processSourceList))
                {
                    ReadOnlyCollection<RealTimeProcessSource> oldProcessSources = this.ProcessSources;
                    this.ProcessSources = new ReadOnlyCollection<RealTimeProcessSource>(processSourceList.ToArray());

                    // Sources dropped from the new list are unhooked and disposed; reused ones
                    // appear in both lists and are kept.
                    foreach (var oldSource in oldProcessSources)
                    {
                        if (!processSourceList.Contains(oldSource))
                        {
                            if(oldSource.ProcessRealTimeData != null)
                            {
                                oldSource.ProcessRealTimeData.RealTimeCommentAdded -= this.ProcessRealTimeData_RealTimeCommentAdded;
                            }
                            oldSource.AvailableSeriesChanged -= this.ProcessSource_AvailableSeriesChanged;
                            oldSource.Dispose();
                        }
                    }
                    // A new set of processes also raises a time offset change.
                    this.NotifyTimeOffsetsChanged();
                }
            }
            finally
            {
                this.EndChange();
            }
        }

        /// <summary>
        /// Added comments, like snapshot changes below, are reported as time offset changes, not as
        /// source changes.
        /// </summary>
        private void ProcessRealTimeData_RealTimeCommentAdded(object sender, EventArgs e)
        {
            this.NotifyTimeOffsetsChanged();
        }

        private void SessionFile_SnapshotsChanged(object sender, EventArgs e)
        {
            this.NotifyTimeOffsetsChanged();
        }

        /// <summary>
        /// A process source whose available series change counts as a change to the whole source,
        /// and the change is batched if one is in progress.
        /// </summary>
        private void ProcessSource_AvailableSeriesChanged(object sender, EventArgs e)
        {
            this.NotifyChange();
        }

        /// <summary>
        /// Clearing Comparison first unsubscribes from it, so no comparison event can re-resolve
        /// during teardown. Clearing Session then releases the session reference, drops the perf
        /// counters and disposes all process sources. With SourceReference null,
        /// ResolveFromComparison does nothing afterwards.
        /// </summary>
        protected override void OnReleased()
        {
            this.Comparison = null;
            this.Session = null;
            this.SourceReference = null;
        }
    }
}
