/*
 * Merges the real-time entries that one profiled process reports, per runtime and for unmanaged
 * resources, into one observable list of combined type and resource entries. It also drives the
 * managed, runtime and resource statistics, either for the live end of the data or for a chosen
 * session time. Setting Process, RealTimeData, ExecutionContextFilter or NameProvider rebuilds all
 * caches through UpdateAllRealTimeData. Incoming updates are collected in a pending set and
 * throttled to one UpdateRealTimeData pass per 500 ms. Aggregated values are fetched
 * asynchronously from a RealTimeEntryProvider, and only the newest operation's result is applied.
 * A follow-up operation then resolves the names of types and resources that were first seen only
 * as ids.
 */
using DevExpress.Mvvm.UI.Interactivity;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// Represents combined real-time data for a particular profiled process.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class abstracts away the difference between real-time data coming from a snapshot, 
    /// and real-time data coming from a active profiling session. For an active session the realtime
    /// data is continously updated in contrast to snapshot realtime data.
    /// </para>
    /// <para>
    /// This class also provides filtering or managed real-time data via the <see cref="ExecutionContextFilter"/>
    /// property.
    /// </para>
    /// </remarks>
    public sealed class CombinedRealTimeDataProvider 
    {

        /// <summary>
        /// Minimum spacing between two throttled update passes in DelayUpdateRealTimeData. Updates
        /// requested sooner are deferred by a timer, not dropped.
        /// </summary>
        private static readonly TimeSpan TimeBetweenUpdates = TimeSpan.FromMilliseconds(500.0);

        /// <summary>
        /// Shared by every combined type entry for rendering names. Replacing it through
        /// NameProvider rebuilds all entries.
        /// </summary>
        private Metadata.NameProvider nameProvider = new Metadata.NameProvider(Metadata.SyntaxLanguage.CSharp, true);


        /// <summary>
        /// Current data source. Null means there is nothing to show, and the buffers, entries and
        /// provider are cleared on rebuild.
        /// </summary>
        private ProcessRealTimeData m_realTimeData;
        private ManagedExecutionContextFilter m_ecFilter;
        private ProfiledProcess process;

        private RealTimeRuntimeStatistics m_runtimeStatistics;
        private RealTimeManagedStatistics m_managedStatistics;
        private RealTimeResourceStatistics m_resourceStatistics;

        /// <summary>
        /// Session time in seconds that is displayed. Null means live data; see Time and
        /// IsLiveData.
        /// </summary>
        private double? m_bufferTime;



        /// <summary>
        /// One buffer cursor per managed runtime, created lazily by EnsureRuntimeBuffers. It is
        /// cleared on every full rebuild so the cursors are positioned again by InitBufferData.
        /// </summary>
        private Dictionary<ManagedRuntime, RealTimeBufferData> m_managedBuffers = new Dictionary<ManagedRuntime, RealTimeBufferData>(2);

        /// <summary>
        /// Holds every combined type and resource entry in insertion order. The two dictionaries
        /// below index the same objects, so entries must be added to, and cleared from, all three
        /// together.
        /// </summary>
        private ObservableCollection<CombinedRealTimeInstanceSetEntry> m_allCombinedEntries = new ObservableCollection<CombinedRealTimeInstanceSetEntry>();

        private Dictionary<ManagedType, CombinedRealTimeTypeEntry> m_combinedTypeEntries = new Dictionary<ManagedType, CombinedRealTimeTypeEntry>();
        private Dictionary<UnmanagedResource, CombinedRealTimeResourceEntry> m_combinedResourceEntries = new Dictionary<UnmanagedResource, CombinedRealTimeResourceEntry>();

        private ISyncContextEx syncContext;
        private RealTimeBufferData m_resourceBuffer;

        /// <summary>
        /// Entries reported since the last update pass. A set, so an entry reported several times
        /// within one throttling window is merged only once.
        /// </summary>
        private HashSet<RealTimeInstanceSetEntry> pendingNewEntries = new HashSet<RealTimeInstanceSetEntry>();

        /// <summary>
        /// Default is true when no data is loaded; otherwise it mirrors the session's instance
        /// tracking setting. It is read when a combined type entry is created.
        /// </summary>
        private bool m_hasFullInstanceTracking = true;
        /// <summary>
        /// Nesting depth of Suspend calls. Update passes are skipped while it is above zero.
        /// </summary>
        private int suspendCount;
        public RealTimeEntryProvider entryProvider;

        /// <summary>
        /// Creates the real-time data presenter.
        /// </summary>
        /// <param name="syncContext">The context synchronization context to use for
        /// async communication with the notifiers.
        /// </param>
        public CombinedRealTimeDataProvider(ISyncContextEx syncContext = null)
        {
            // Falls back to the ambient context, so a provider built on the UI thread marshals its
            // callbacks there without being given a context.
            this.syncContext = syncContext ?? SyncContextEx.Current;

            // The statistics objects receive this instance and are created before any data is
            // attached. Later rebuilds only reinitialise them and never recreate them.
            this.m_managedStatistics = RealTimeManagedStatistics.Create(this);
            this.m_runtimeStatistics = RealTimeRuntimeStatistics.Create(this);
            this.m_resourceStatistics = RealTimeResourceStatistics.Create(this);
        }
        public Metadata.NameProvider NameProvider
        {
            get { return nameProvider; }
            set
            {
                // Reference comparison: assigning the same provider again causes no rebuild. A
                // different provider rebuilds all entries so they pick up the new names.
                if (nameProvider != value)
                {
                    nameProvider = value;
                    UpdateAllRealTimeData();
                }
            }
        }
        public RealTimeManagedStatistics ManagedStatistics
        {
            get { return m_managedStatistics; }
        }

        public RealTimeRuntimeStatistics RuntimeStatistics
        {
            get { return m_runtimeStatistics; }
        }

        public RealTimeResourceStatistics ResourceStatistics
        {
            get { return m_resourceStatistics; }
        }

        /// <summary>
        /// This event is raised when the <see cref="ExecutionContextFilter"/> has
        /// been changed.
        /// </summary>
        public event EventHandler ExecutionContextFilterChanged;

        /// <summary>
        /// This event is raised when real-time data has been updated.
        /// </summary>
        public event EventHandler RealTimeDataChanged;

        /// <summary>
        /// This event is raised when real-time data is about to be updated.
        /// </summary>
        public event EventHandler BeginRealTimeDataUpdate;


        /// <summary>
        /// This event is raised when real-time data has finished updating.
        /// </summary>
        public event CombinedRealTimeDataChangedEventHandler RealTimeDataUpdated;

        /// <summary>
        /// This event is raised when real-time data input buffers changed.
        /// </summary>
        public event EventHandler RealTimeBuffersChanged;

        /// <summary>
        /// This event is raised when a new Real-time comment has been added
        /// </summary>
        public event EventHandler RealTimeCommentAdded;

        /// <summary>
        /// This event is raised when the <see cref="HasStaleEntries"/> property
        /// changes.
        /// </summary>
        public event EventHandler HasStaleEntriesChanged;

        /// <summary>
        /// Forwarded unchanged from the attached RealTimeData whenever its set of collected types
        /// or resources changes.
        /// </summary>
        public event EventHandler CollectedEntriesChanged;

        private bool hasStaleEntries;

        public bool HasStaleEntries
        {
            get { return hasStaleEntries; }
            private set
            {
                // The flag is pushed into every combined entry, so each row reflects whether the
                // values it shows are behind the current request.
                if (hasStaleEntries != value)
                {
                    hasStaleEntries = value;
                    foreach (CombinedRealTimeInstanceSetEntry combinedEntry in this.m_allCombinedEntries)
                        combinedEntry.IsStale = value;

                    if (HasStaleEntriesChanged != null)
                        HasStaleEntriesChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the profile process.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The <see cref="Process"/> property is kept in sync with 
        /// <see cref="RealTimeData"/> to enable to caller to only set a single
        /// property and with the <see cref="ProfiledProcess.RealTimeData"/> property.
        /// </para>
        /// </remarks>
        public ProfiledProcess Process
        {
            get
            {

                return process;

            }
            set
            {

                // The old process is unsubscribed before the field changes, so its later
                // RealTimeDataChanged events cannot replace the data of the new process.
                if (process != value)
                {
                    if (process != null)
                        process.RealTimeDataChanged -= process_RealTimeDataChanged;

                    process = value;

                    if (process != null)
                    {
                        // Setting RealTimeData here does the full rebuild synchronously, before
                        // the subscription is added below.
                        RealTimeData = process.RealTimeData;
                        process.RealTimeDataChanged += new System.EventHandler(process_RealTimeDataChanged);
                    }
                    else
                        RealTimeData = null;
                }
            }
        }

        /// <summary>
        /// Suspends notifications about changes to the underlying data.
        /// </summary>
        public void Suspend()
        {
            // Each call must be matched by one Resume call.
            suspendCount++;
        }

        /// <summary>
        /// Resumes notifications about changes to the underlying data and
        /// initi an update of the relevant caches.
        /// </summary>
        public void Resume()
        {
            // Only the call that brings the count back to exactly zero triggers an update. Inner
            // Resume calls of a nested pair do nothing further.
            suspendCount--;
            if (suspendCount == 0)
                UpdateRealTimeData();
        }

        private void process_RealTimeDataChanged(object sender, EventArgs e)
        {
            // The event may come from another thread, so the swap is always posted to the sync
            // context. Process is read when the posted action runs, so a process change made in
            // between wins.
            this.syncContext.BeginInvokeAlways(() =>
            {
                if (this.process != null)
                    this.RealTimeData = this.process.RealTimeData;
                else
                    this.RealTimeData = null;
            });
        }

        /// <summary>
        /// Gets or sets the available real-time data.
        /// </summary>
        public ProcessRealTimeData RealTimeData
        {
            get
            {
                return m_realTimeData;
            }
            private set
            {
                if (this.m_realTimeData != value)
                {
                    // Handlers are detached from the old data first, so its late events cannot
                    // feed entries into the rebuilt state.
                    if (this.m_realTimeData != null)
                    {
                        this.m_realTimeData.RealTimeCommentAdded -= realTimeData_RealTimeCommentAdded;
                        this.m_realTimeData.RealTimeDataUpdated -= realTimeData_RealTimeDataUpdated;
                        this.m_realTimeData.CollectedEntriesChanged -= realTimeData_CollectedEntriesChanged;
                    }
                    // A pending throttled update and any in-flight retrieval belong to the old
                    // data and are discarded.
                    if (this.entriesTimer != null)
                    {
                        this.entriesTimer.Stop();
                        this.entriesTimer = null;
                    }
                    CancelAsyncUpdateEntries();
                    // Marked stale before the rebuild, because the combined values only become
                    // current once a retrieval for the new data completes.
                    this.HasStaleEntries = true;
                    this.m_realTimeData = value;
                    // New data always starts in live mode; a time chosen for the previous data is
                    // dropped.
                    this.m_bufferTime = null;

                    if (m_realTimeData != null)
                    {
                        m_realTimeData.RealTimeCommentAdded += realTimeData_RealTimeCommentAdded;
                        m_realTimeData.RealTimeDataUpdated += realTimeData_RealTimeDataUpdated;
                        m_realTimeData.CollectedEntriesChanged += realTimeData_CollectedEntriesChanged;
                    }

                    // Rebuild happens after the subscription, and both change events are raised
                    // only after the caches match the new data.
                    UpdateAllRealTimeData();



                    if (RealTimeDataChanged != null)
                        RealTimeDataChanged(this, EventArgs.Empty);
                    if (RealTimeBuffersChanged != null)
                        RealTimeBuffersChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the execution context filter.
        /// </summary>
        public ManagedExecutionContextFilter ExecutionContextFilter
        {
            get { return m_ecFilter; }
            set
            {
                if (m_ecFilter != value)
                {
                    // The filter decides which raw entries are merged and is passed to the entry
                    // provider, so both are rebuilt.
                    m_ecFilter = value;

                    UpdateAllRealTimeData();

                    if (ExecutionContextFilterChanged != null)
                        ExecutionContextFilterChanged(this, EventArgs.Empty);
                }
            }
        }

        private void UpdateAllRealTimeData()
        {
            // Clears the cursors and pending entries so that EnsureRuntimeBuffers and
            // InitBufferData start from scratch for the current data and time.
            this.m_managedBuffers.Clear();
            this.m_resourceBuffer = null;
            this.pendingNewEntries.Clear();

            EnsureRuntimeBuffers();
            InitBufferData();
            // Zeroed report counts are passed to the next GetLastEntriesAsync call, so the next
            // live retrieval is not relative to results of the previous data or filter.
            this.lastUpdateDeltaCount = 0;
            this.lastUpdateAveragingReportCount = 0;
            // Computed before InitRealTimeList, because AddCombinedTypeEntry passes this flag into
            // each new combined type entry.
            this.m_hasFullInstanceTracking = (m_realTimeData != null) ? (m_realTimeData.Session.InstanceTracking == InstanceTracking.Full) : true;
            UpdateEntryProvider();
            InitRealTimeList();

            // Set before InitRealTimeData below, so the managed statistics initialise with the
            // current tracking mode.
            this.m_managedStatistics.HasFullInstanceTracking = this.m_hasFullInstanceTracking;

            this.m_managedStatistics.InitRealTimeData();
            this.m_runtimeStatistics.InitRealTimeData();
            this.m_resourceStatistics.InitRealTimeData();

        }

        private void UpdateEntryProvider()
        {
            if (this.m_realTimeData != null)
            {
                // Built from the process and the current filter, not from the real-time data
                // object. A filter change therefore needs a new provider, which
                // UpdateAllRealTimeData creates.
                RealTimeEntryProvider provider = RealTimeEntryProvider.Create(this.process, this.ExecutionContextFilter);
                this.entryProvider = provider;

            }
            else
            {
                this.entryProvider = null;
                
            }
        }

        internal IList<CombinedRealTimeInstanceSetEntry> AllCombinedEntries
        {
            get { return this.m_allCombinedEntries; }
        }

        internal System.Collections.IList AllCombinedEntriesList
        {
            get { return this.m_allCombinedEntries; }
        }

        private void realTimeData_RealTimeDataUpdated(object sender, RealTimeDataChangedEventArgs e)
        {
            // Does not update immediately. The new entries are queued and the throttle decides
            // when a pass runs.
            DelayUpdateRealTimeData(e.NewEntries);
        }
        /// <summary>
        /// Starts at DateTime.MinValue, so the first throttled request runs at once. It is set only
        /// when an update runs immediately, not when it runs from the timer.
        /// </summary>
        private DateTime timeLastEntriesCheck;
        /// <summary>
        /// Non-null only while a deferred update is scheduled. Its presence stops further requests
        /// from creating a second timer.
        /// </summary>
        private DispatcherTimer entriesTimer;


        /// <summary>
        /// Shortest span, in seconds, that InitAveragingData accepts as an averaging window.
        /// Shorter spans leave averaging disabled for that buffer.
        /// </summary>
        double minAveragingTime = 0.1;
        /// <summary>
        /// Report counts of the last applied result, set in ApplyChangedEntries and passed back to
        /// GetLastEntriesAsync. Zeroing them requests a retrieval that does not build on earlier
        /// results.
        /// </summary>
        private int lastUpdateDeltaCount = 0;
        private int lastUpdateAveragingReportCount = 0;

        /// <summary>
        /// Only the operation stored here may apply its result. Every completion callback compares
        /// itself against this field.
        /// </summary>
        private AsyncOp updateEntriesOp;
        /// <summary>
        /// True from the start of a live retrieval until its results, including name resolution,
        /// are fully applied.
        /// </summary>
        private bool isRetrievingLastEntries;
        /// <summary>
        /// Records that another live retrieval was requested while one was running, so
        /// EndUpdateEntries starts one more.
        /// </summary>
        private bool pendingRetrieveLast;
        private bool associateMemory;



        private void UpdateRealTimeData()
        {
            // Suspended passes are skipped entirely. Queued entries stay in pendingNewEntries
            // until Resume runs the pass.
            if (suspendCount > 0)
                return;



            // Only an active session in live mode polls new aggregated values. Snapshots and
            // historic times fetch only when the time or settings change.
            if (this.process != null && this.process.Session is Profiler.ActiveSession && !this.m_bufferTime.HasValue)
            {
                BeginRetrieveEntries(false, false);
            }

            // New runtimes can appear while the process runs. Their buffers must exist before the
            // statistics and UpdateEntries look them up.
            bool buffersHasChanged = EnsureRuntimeBuffers();

            m_managedStatistics.UpdateRealTimeData();
            m_runtimeStatistics.UpdateRealTimeData();
            m_resourceStatistics.UpdateRealTimeData();


            // Merges the queued entries before the set is cleared, so entries that arrive during
            // the merge are kept for the next pass.
            this.UpdateEntries(pendingNewEntries);
            this.pendingNewEntries.Clear();

            if (buffersHasChanged && RealTimeBuffersChanged != null)
            {
                RealTimeBuffersChanged(this, EventArgs.Empty);
            }
        }

        private void DelayUpdateRealTimeData(ICollection<RealTimeInstanceSetEntry> newEntries)
        {
            // Entries are queued even while suspended, so Resume's update pass includes them.
            if (newEntries != null)
            {
                foreach (var entry in newEntries)
                {
                    this.pendingNewEntries.Add(entry);
                }
            }
            if (suspendCount > 0) return;

            // Time left in the 500 ms window. For example, a last check 200 ms ago gives 300 ms,
            // which becomes the timer interval below.
            TimeSpan remainingTime = TimeBetweenUpdates - (DateTime.UtcNow - this.timeLastEntriesCheck);

            if (remainingTime.Ticks <= 0)
            {
                // A scheduled timer is stopped because this immediate pass already covers what it
                // would have done.
                if (this.entriesTimer != null)
                {
                    this.entriesTimer.Stop();
                    this.entriesTimer = null;
                }

                this.timeLastEntriesCheck = DateTime.UtcNow;
                UpdateRealTimeData();

            }
            else
            {
                // An existing timer already covers this window. The new entries just wait in the
                // pending set for its tick.
                if (this.entriesTimer == null)
                {
                    this.entriesTimer = new DispatcherTimer();
                    this.entriesTimer.Interval = remainingTime;
                    this.entriesTimer.Tick += (s, e) =>
                    {
                        // The timer is dropped before updating, so a request made during the pass
                        // schedules a fresh timer.
                        if (this.entriesTimer != null)
                        {

                            this.entriesTimer.Stop();
                            this.entriesTimer = null;

                        }
                        UpdateRealTimeData();
                    };
                    this.entriesTimer.Start();
                }
            }

        }

        private void BeginRetrieveEntries(bool delay, bool forceUpdate)
        {

            // Live retrievals are coalesced. Historic retrievals always cancel the previous one,
            // because only the latest selected time matters.
            bool isLive = !this.m_bufferTime.HasValue;
            if (isLive)
            {
                // A live retrieval is already running. The request is recorded and
                // EndUpdateEntries starts it after the current one finishes, so at most one live
                // fetch runs at a time.
                if (this.isRetrievingLastEntries && !forceUpdate)
                {
                    this.pendingRetrieveLast = true;
                    HasStaleEntries = true;
                    return;
                }
                else
                {
                    // A forced live update, such as a change to AssociateMemory, does not wait and
                    // abandons the running retrieval.
                    CancelAsyncUpdateEntries();
                }
            }
            else
            {
                CancelAsyncUpdateEntries();
            }
            // Captured with the averaging settings so a running operation keeps consistent inputs
            // even if the fields change before it executes.
            RealTimeEntryProvider provider = this.entryProvider;
            if (provider != null)
            {
                double currentAveragingTime = this.AveragingTime;
                bool currentAssociateMemory = this.AssociateMemory;
                TaskMethodInvoker<FullAggregatedRealTimeData> async_getAggreatetData = (opInfo) =>
                    provider.GetLastEntriesAsync(this.lastUpdateDeltaCount, currentAveragingTime, this.lastUpdateAveragingReportCount, currentAssociateMemory, opInfo);
                if (isLive)
                {
                    this.isRetrievingLastEntries = true;
                    if (forceUpdate)
                    {
                        this.lastUpdateDeltaCount = 0;
                        this.lastUpdateAveragingReportCount = 0;
                    }


                    AsyncOp<FullAggregatedRealTimeData> op = AsyncOp.Execute(async_getAggreatetData);

                    HandleRetrieveEntriesOp(op, false);
                }
                else
                {
                    // A historic fetch replaces all values, so the rows are marked stale until it
                    // completes.
                    HasStaleEntries = true;
                    double reportTime = this.m_bufferTime.Value;

                    TaskMethodInvoker<FullAggregatedRealTimeData> task_getAggreatetData = async (token) =>
                    {
                        return await Task.Run<FullAggregatedRealTimeData>(async () =>
                        {
                            // Waits before fetching, longer for a remote provider. A rapid series
                            // of Time changes is cancelled one after another, so only the final
                            // time is actually queried.
                            await Task.Delay(provider.IsRemote ? 500 : 200);

                            // Returns early when cancelled during the wait, so a superseded time
                            // does not cost a provider call.
                            if (token.IsCancelled)
                                return null;

                            return await provider.GetEntriesAtAsync(reportTime, currentAveragingTime, currentAssociateMemory, token);
                        });
                    };

                    AsyncOp<FullAggregatedRealTimeData> op = AsyncOp.Execute(task_getAggreatetData);

                    // Historic results describe one point in time, so they are applied with reset.
                    // Live results are applied as updates.
                    HandleRetrieveEntriesOp(op, true);
                }
            }
        }

        private void HandleRetrieveEntriesOp(AsyncOp<FullAggregatedRealTimeData> op, bool reset)
        {
            this.updateEntriesOp = op;
            op.GetResult(res =>
            {
                // A retrieval that was cancelled or superseded no longer matches the stored
                // operation. Its result is ignored even if it completed.
                if (op == this.updateEntriesOp)
                {
                    this.updateEntriesOp = null;
                    if (res.HasResult)
                    {
                        if (BeginRealTimeDataUpdate != null)
                            BeginRealTimeDataUpdate(this, EventArgs.Empty);

                        // Both change events bracket the merge, so listeners see a consistent set
                        // of values.
                        this.ApplyChangedEntries(res.Result, reset);

                        if (RealTimeDataUpdated != null)
                            RealTimeDataUpdated(this, new CombinedRealTimeDataChangedEventArgs(null));

                        // ApplyChangedEntries may have created placeholder types or resources.
                        // Their names are fetched in a second operation that becomes the current
                        // one, so cancellation also covers it.
                        if (this.uninitializedTypes.Count > 0 || this.uninitializedResources.Count > 0)
                        {
                            TaskMethodInvoker retrieveTypesAction = opInfo =>
                            {
                                return this.RetrieveUnitializedTypes(opInfo);
                            };

                            AsyncOp typesOp = AsyncOp.Execute(retrieveTypesAction);
                            this.updateEntriesOp = typesOp;
                            typesOp.GetResult(typesRes =>
                            {
                                if (typesOp == this.updateEntriesOp)
                                {
                                    this.updateEntriesOp = null;
                                    if (res.HasResult)
                                    {

                                        // Names are re-rendered only after the lookup, because the
                                        // placeholders had no names when their entries were built.
                                        this.UpdateNames();
                                        this.EndUpdateEntries();
                                    }
                                    else
                                    {
                                        // No result means the retrieval was cancelled or failed.
                                        // The flags are cleared so the next live request starts a
                                        // new fetch and is not queued forever.
                                        this.isRetrievingLastEntries = false;
                                        this.pendingRetrieveLast = false;
                                    }
                                }
                            });
                        }
                        else
                        {
                            EndUpdateEntries();
                        }
                    }
                    else
                    {
                        this.isRetrievingLastEntries = false;
                        this.pendingRetrieveLast = false;
                    }
                }
            });
        }

        /// <summary>
        /// Ids of types and resources that were created as placeholders and still wait for their
        /// names. Ids leave the sets only after a successful lookup.
        /// </summary>
        private HashSet<ManagedTypeId> uninitializedTypes = new HashSet<ManagedTypeId>();
        private HashSet<uint> uninitializedResources = new HashSet<uint>();
        private void UpdateNames()
        {
            foreach (var typeEntry in this.m_combinedTypeEntries.Values)
                typeEntry.UpdateName(this.NameProvider);

            foreach (var resourceEntries in this.m_combinedResourceEntries.Values)
                resourceEntries.UpdateName();
        }

        private void EndUpdateEntries()
        {
            // A request queued during the last live retrieval is started now. Entries stay stale
            // because newer values are already being fetched.
            if (this.pendingRetrieveLast)
            {
                this.isRetrievingLastEntries = false;
                this.pendingRetrieveLast = false;
                BeginRetrieveEntries(true, false);
            }
            else
            {
                this.HasStaleEntries = false;

                this.isRetrievingLastEntries = false;
                this.pendingRetrieveLast = false;
            }
        }

        private async Task RetrieveUnitializedTypes(OpInfoToken opInfo)
        {

            // Works on array snapshots, so ids added while the lookup is awaited stay in the sets
            // for the next round.
            if (this.uninitializedTypes.Count > 0 || this.uninitializedResources.Count > 0)
            {
                RealTimeEntryProvider provider = this.entryProvider;
                ManagedTypeId[] types = this.uninitializedTypes.ToArray();
                uint[] resources = this.uninitializedResources.ToArray();

                await provider.UpdateUninitializedTypeNames(types, resources, opInfo);

                // Ids are removed only after a lookup that was not cancelled, so cancelled ids are
                // retried the next time.
                opInfo.CheckCancelled();

                foreach (var type in types)
                    uninitializedTypes.Remove(type);

                foreach (var resource in resources)
                    uninitializedResources.Remove(resource);
            }
        }



        /// <summary>
        /// Guards hasPendingCommentAdded, which is set when the data raises a comment event and
        /// cleared in the callback on the sync context.
        /// </summary>
        private object commentSync = new object();
        private bool hasPendingCommentAdded;
        private void CancelAsyncUpdateEntries()
        {
            if (this.updateEntriesOp != null)
            {
                // Flags are cleared before cancelling, and the field is nulled so that the
                // cancelled operation's callback fails the current-operation check.
                this.pendingRetrieveLast = false;
                this.isRetrievingLastEntries = false;
                this.updateEntriesOp.Cancel();
                this.updateEntriesOp = null;

            }
        }

        private static async Task<FullAggregatedRealTimeData> DelayedGetEntriesAtAsync(RealTimeEntryProvider provider, 
            double reportTime, double averagingTime , bool associateMemory, OpInfoToken opInfo)
        {
            // Passing the token makes the delay throw on cancellation, which ends the task before
            // the provider is queried.
            await Task.Delay(200, opInfo.CancellationToken);
            FullAggregatedRealTimeData resultData = await provider.GetEntriesAtAsync(reportTime, averagingTime, associateMemory, opInfo);

            return resultData;
        }

        private void ApplyChangedEntries(FullAggregatedRealTimeData combinedRealTimeData, bool reset)
        {

            // Reset means the result holds full values for one time, not an update.
            this.m_managedStatistics.Update(combinedRealTimeData.TypeSummaryEntry, reset);

            HashSet<CombinedRealTimeInstanceSetEntry> currentEntries = null;

            // With reset, every entry touched by this result is recorded, so entries absent from
            // it can be reset at the end.
            if (reset)
            {
                currentEntries = new HashSet<CombinedRealTimeInstanceSetEntry>();
            }
            foreach (AggregatedRealTimeTypeData typeData in combinedRealTimeData.TypeEntries)
            {
                ManagedTypeId typeId = typeData.TypeId;
                // A type id the process has not resolved yet gets a nameless placeholder type, and
                // its id is queued for RetrieveUnitializedTypes.
                ManagedType type = this.process.GetManagedType(typeId);
                if (type == null)
                {
                    type = this.process.AddUnitializedManagedType(typeId);
                    this.uninitializedTypes.Add(typeId);
                }

                // Get-or-create, so a result for a type with no raw entries still produces a row.
                CombinedRealTimeTypeEntry typeEntry = AddCombinedTypeEntry(type);

                typeEntry.Update(typeData, reset);

                if (currentEntries != null)
                {
                    currentEntries.Add(typeEntry);
                }
            }

            // Resource data is optional in a result. Resource statistics and entries are only
            // touched when present.
            if (combinedRealTimeData.ResourceSummaryEntry != null)
            {
                this.m_resourceStatistics.Update(combinedRealTimeData.ResourceSummaryEntry, reset);
            }

            if (combinedRealTimeData.ResourceEntries != null)
            {
                foreach (AggregatedRealTimeResourceData resourceData in combinedRealTimeData.ResourceEntries)
                {
                    uint resourceId = resourceData.ResourceId;
                    UnmanagedResource resource = this.process.GetUnmanagedResource(resourceId);
                    if (resource == null)
                    {
                        resource = this.process.AddUnitializedUnmanagedResource(resourceId);
                        this.uninitializedResources.Add(resourceId);
                    }

                    CombinedRealTimeResourceEntry resourceEntry = AddCombinedResourceEntry(resource);

                    resourceEntry.Update(resourceData, reset);

                    if (currentEntries != null)
                    {
                        currentEntries.Add(resourceEntry);
                    }
                }
            }
            // Without this, a type that had instances at a previously selected time but none at
            // the new time would keep showing its old values.
            if (currentEntries != null)
            {
                foreach (CombinedRealTimeTypeEntry entry in this.m_combinedTypeEntries.Values)
                {
                    if (!currentEntries.Contains(entry))
                        entry.Reset();
                }

                foreach (var entry in this.m_combinedResourceEntries.Values)
                {
                    if (!currentEntries.Contains(entry))
                        entry.Reset();
                }
            }

            // Stored for the next GetLastEntriesAsync call, which receives them as the starting
            // point.
            this.lastUpdateDeltaCount = combinedRealTimeData.ReportCount;
            this.lastUpdateAveragingReportCount = combinedRealTimeData.AveragingReportsCount;
        }

        private void realTimeData_RealTimeCommentAdded(object sender, EventArgs e)
        {
            bool startCallback = false;

            lock (this.commentSync)
            {
                // Only the first event of a burst schedules a callback. For example, three events
                // before the dispatch produce one RealTimeCommentAdded.
                if (!this.hasPendingCommentAdded)
                {
                    this.hasPendingCommentAdded = true;
                    startCallback = true;
                }
            }

            if (startCallback)
            {
                this.syncContext.BeginInvokeIfRequired(() =>
                {
                    // Cleared inside the callback, so an event arriving after this point schedules
                    // a new notification.
                    this.hasPendingCommentAdded = false;

                    if (this.RealTimeCommentAdded != null)
                        RealTimeCommentAdded(this, e);
                });
            }
        }
        private void realTimeData_CollectedEntriesChanged(object sender, EventArgs e)
        {
            CollectedEntriesChanged?.Invoke(this, e);
        }


        /// <summary>
        /// Gets or sets the current time range of this history, defined in seconds from 
        /// the session start time.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If <see cref="Time" /> is null, real-time profiling (i.e. the latest data 
        /// buffers) is being displayed, whereas a specific time displays the real-time
        /// data at the specified time.
        /// </para>
        /// <para>
        /// The time is relative to the start of the profiling session. 
        /// </para>
        /// </remarks>
        public double? Time
        {
            get { return m_bufferTime; }
            set
            {
                // Two set times count as different only when they differ by at least 0.5 s: 10.0
                // to 10.3 is ignored, 10.0 to 10.6 fetches. Switching between live and a time
                // always counts.
                if (m_bufferTime.HasValue && value.HasValue ? Math.Abs(m_bufferTime.Value - value.Value) >= 0.5 : m_bufferTime != value)
                {
                    m_bufferTime = value;

                    // A new time is not relative to the previous retrieval, so the report counts
                    // restart at zero before fetching.
                    this.lastUpdateAveragingReportCount = 0;
                    this.lastUpdateDeltaCount = 0;
                    BeginRetrieveEntries(true, false);
                }
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether this provider is updating from
        /// the current, 'live', data.
        /// </summary>
        public bool IsLiveData
        {
            get { return !m_bufferTime.HasValue; }
        }

        private void InitBufferData()
        {
            if (m_realTimeData != null)
            {
                int deltaIndex;
                if (m_bufferTime.HasValue)
                {
                    // Historic mode uses the last report at or before the chosen time. It is -1
                    // when the time precedes all retained reports.
                    deltaIndex = FindFirstLowerOrEqual(m_realTimeData.ReportTimes, m_bufferTime.Value);
                }
                else
                {
                    // Live mode points at the newest report.
                    deltaIndex = m_realTimeData.ReportTimes.TotalCount - 1;
                }

                foreach (RealTimeBufferData rtBuffer in m_managedBuffers.Values)
                {
                    rtBuffer.m_deltaIndex = deltaIndex;

                    if (m_bufferTime.HasValue)
                    {
                        if (rtBuffer.RealTimeData is RuntimeRealTimeData historicRealTimeBuffer)
                        {
                            // Maps the report index to the last GC and full GC report at or before
                            // it, using the index lists of the runtime's history.
                            rtBuffer.m_gcIndex = FindFirstLowerEqual(historicRealTimeBuffer.GcReportIndices, deltaIndex);
                            rtBuffer.m_fullGcIndex = FindFirstLowerEqual(historicRealTimeBuffer.FullGcReportIndices, deltaIndex);
                        }
                        rtBuffer.m_isLiveData = false;
                    }
                    else
                    {
                        if ((rtBuffer.RealTimeData is RuntimeRealTimeData liveRealTimeData))
                        {
                            rtBuffer.m_gcIndex = liveRealTimeData.GcReports.ExpandedTotalCount - 1;
                            rtBuffer.m_fullGcIndex = liveRealTimeData.FullGcReports.ExpandedTotalCount - 1;
                        }

                        rtBuffer.m_isLiveData = true;
                    }
                    // Forces consumers to refresh GC figures, because the cursor may have moved to
                    // an unrelated position.
                    rtBuffer.m_gcChanged = true;
                    rtBuffer.m_fullGcChanged = true;

                    InitAveragingData(rtBuffer);
                }

                if (m_resourceBuffer != null)
                {
                    m_resourceBuffer.m_deltaIndex = deltaIndex;
                    if (m_bufferTime.HasValue)
                    {
                        m_resourceBuffer.m_isLiveData = !m_bufferTime.HasValue;
                    }

                    InitAveragingData(m_resourceBuffer);
                }

            }
        }

        /// <summary>
        /// Binary search over the retained range LinearIndexBase..TotalCount-1, which must be in
        /// ascending order. It returns the index of the last value at or below the given value, or
        /// -1 when the range is empty or every value is larger. Example: times 1, 2, 3, 5 at
        /// indices 0 to 3 with value 4 narrows min to 2 and max to 3, then returns 2.
        /// </summary>
        private static int FindFirstLowerOrEqual(HistoryBuffer<double> data, double value)
        {
            int min = data.LinearIndexBase;
            int max = data.TotalCount - 1;

            if (max < min)
                return -1;

            // Checks both ends first, so the loop runs only when the answer lies strictly inside
            // the range.
            if (data[max] <= value)
                return max;

            if (data[min] > value)
                return -1;

            do
            {
                int mid = (min + max) / 2;
                double midValue = data[mid];

                if (midValue > value)
                    max = mid;
                else if (midValue < value)
                    min = mid;
                else
                    return (mid);
            } while (max - min > 1);

            return min;
        }

        /// <summary>
        /// Same search as FindFirstLowerOrEqual on ascending report indices. It finds the last GC
        /// report index at or before a given report index.
        /// </summary>
        private static int FindFirstLowerEqual(HistoryBuffer<int> data, int value)
        {
            int min = data.LinearIndexBase;
            int max = data.TotalCount - 1;

            if (max < min)
                return -1;

            if (data[max] <= value)
                return max;

            if (data[min] > value)
                return -1;

            do
            {
                int mid = (min + max) / 2;
                double midValue = data[mid];

                if (midValue > value)
                    max = mid;
                else if (midValue < value)
                    min = mid;
                else
                    return (mid);
            } while (max - min > 1);

            return min;
        }

        /// <summary>
        /// Gets or sets the averaging time.
        /// </summary>
        public double AveragingTime
        {
            get { return averagingTime; }
            set
            {
                if (averagingTime != value)
                {
                    averagingTime = value;

                    // Changing the averaging window changes every aggregated value, so a retrieval
                    // is requested, or queued if a live one is running.
                    BeginRetrieveEntries(true, false);

                }
            }

        }
        /// <summary>
        /// Gets or sets whether reported memory usage should be associated with
        /// type instances.
        /// </summary>
        public bool AssociateMemory
        {
            get { return associateMemory; }
            set
            {
                if (associateMemory != value)
                {
                    associateMemory = value;

                    // Forced, so a live retrieval already running is cancelled and the counts
                    // restart at zero, instead of the request being queued behind it.
                    BeginRetrieveEntries(false, true);
                }
            }
        }
        /// <summary>
        /// Default averaging window, in seconds, passed to the entry provider.
        /// </summary>
        private double averagingTime = 1.0;

        /// <summary>
        /// Returns null for a runtime that has no buffer yet, meaning EnsureRuntimeBuffers has not
        /// seen it.
        /// </summary>
        internal RealTimeBufferData GetRuntimeBufferData(ManagedRuntime runtime)
        {
            RealTimeBufferData result;
            this.m_managedBuffers.TryGetValue(runtime, out result);
            return result;
        }

        internal RealTimeBufferData ResourceBufferData
        {
            get { return this.m_resourceBuffer; }
        }

        private void InitRealTimeList()
        {
            // Clears the old list first, so the rebuilt list holds only the entries of the current
            // data and filter.
            ClearRealTimeList();
            EnsureRuntimeBuffers();

            if (m_realTimeData != null)
            {
                // Initial entries come already filtered by the data. UpdateEntries applies the
                // same filter again.
                IList<RealTimeInstanceSetEntry> entries = m_realTimeData.GetCurrentEntries(m_ecFilter);
                UpdateEntries(entries);
            }
        }

        private void ClearRealTimeList()
        {
            foreach (CombinedRealTimeInstanceSetEntry entry in this.m_allCombinedEntries)
                entry.CollectChanged -= combinedEntry_CollectChanged;

            m_allCombinedEntries.Clear();
            m_combinedTypeEntries.Clear();
            m_combinedResourceEntries.Clear();
        }

        private void UpdateEntries(ICollection<RealTimeInstanceSetEntry> entries)
        {
            ManagedExecutionContextFilter ecFilter = this.m_ecFilter;

            // Entries of the same managed type from several runtimes are merged into one combined
            // entry, and each keeps its own runtime buffer.
            foreach (RealTimeInstanceSetEntry isEntry in entries)
            {
                // A null filter includes all entries. Entries that are excluded by the execution
                // context filter are never merged.
                if (ecFilter == null || ecFilter.Include(isEntry.Runtime, isEntry.AppDomain, isEntry.Thread))
                {
                    if (isEntry is RealTimeTypeEntry typeEntry)
                    {
                        RealTimeBufferData rtBuffer = GetRuntimeBufferData(typeEntry.Runtime);
                        if (!m_combinedTypeEntries.TryGetValue(typeEntry.Type, out CombinedRealTimeTypeEntry combinedEntry))
                        {
                            ManagedType type = typeEntry.Type;

                            combinedEntry = AddCombinedTypeEntry(type);
                            combinedEntry.Add(typeEntry, rtBuffer);
                        }
                        else
                        {
                            combinedEntry.Add(typeEntry, rtBuffer);
                        }

                    }
                    else if (isEntry is RealTimeResourceEntry resourceEntry)
                    {
                        RealTimeBufferData rtBuffer = this.m_resourceBuffer;
                        if (!m_combinedResourceEntries.TryGetValue(resourceEntry.Resource, out CombinedRealTimeResourceEntry combinedEntry))
                        {
                            // The collect flag starts from the data's collected set, and
                            // CollectChanged writes later changes back.
                            bool collect = m_realTimeData.IsCollectedResource(resourceEntry.Resource);

                            combinedEntry = new CombinedRealTimeResourceEntry(resourceEntry.Resource, collect);

                            combinedEntry.CollectChanged += combinedEntry_CollectChanged;

                            m_combinedResourceEntries.Add(resourceEntry.Resource, combinedEntry);
                            combinedEntry.Add(resourceEntry, rtBuffer);

                            m_allCombinedEntries.Add(combinedEntry);
                        }
                        else
                        {
                            combinedEntry.Add(resourceEntry, rtBuffer);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Get-or-create shared by the initial merge and the retrieval results, so each managed
        /// type has exactly one row.
        /// </summary>
        private CombinedRealTimeTypeEntry AddCombinedTypeEntry(ManagedType type)
        {
            if (!m_combinedTypeEntries.TryGetValue(type, out CombinedRealTimeTypeEntry combinedEntry))
            {
                bool collect = m_realTimeData.IsCollectedType(type);

                // The list count passed here is the index at which the entry is added just below.
                combinedEntry = new CombinedRealTimeTypeEntry(type, collect, m_hasFullInstanceTracking, m_allCombinedEntries.Count, nameProvider);

                combinedEntry.CollectChanged += combinedEntry_CollectChanged;

                m_combinedTypeEntries.Add(type, combinedEntry);

                m_allCombinedEntries.Add(combinedEntry);

            }

            return combinedEntry;
        }

        /// <summary>
        /// Resource counterpart of AddCombinedTypeEntry; each unmanaged resource gets one row.
        /// </summary>
        private CombinedRealTimeResourceEntry AddCombinedResourceEntry(UnmanagedResource type)
        {
            if (!m_combinedResourceEntries.TryGetValue(type, out CombinedRealTimeResourceEntry combinedEntry))
            {
                bool collect = m_realTimeData.IsCollectedResource(type);

                combinedEntry = new CombinedRealTimeResourceEntry(type, collect);

                combinedEntry.CollectChanged += combinedEntry_CollectChanged;

                m_combinedResourceEntries.Add(type, combinedEntry);

                m_allCombinedEntries.Add(combinedEntry);

            }

            return combinedEntry;
        }


        private void combinedEntry_CollectChanged(object sender, EventArgs e)
        {
            ProcessRealTimeData realTimeData = this.RealTimeData;
            if (realTimeData != null)
            {
                // Any sender that is not a type entry is treated as a resource entry. Only these
                // two entry kinds subscribe this handler.
                CombinedRealTimeTypeEntry typeEntry = sender as CombinedRealTimeTypeEntry;
                if (typeEntry != null)
                {
                    if (typeEntry.Collect)
                        realTimeData.AddCollectedType(typeEntry.Type);
                    else
                        realTimeData.RemoveCollectedType(typeEntry.Type);
                }
                else
                {
                    CombinedRealTimeResourceEntry resourceEntry = sender as CombinedRealTimeResourceEntry;
                    if (resourceEntry.Collect)
                        realTimeData.AddCollectedResource(resourceEntry.Resource);
                    else
                        realTimeData.RemoveCollectedResource(resourceEntry.Resource);
                }
            }
        }

        /// <summary>
        /// Returns true when a buffer was created or removed, so callers can raise
        /// RealTimeBuffersChanged. Runtime buffers are only added while data is present, never
        /// removed, except when the data is null.
        /// </summary>
        private bool EnsureRuntimeBuffers()
        {
            bool buffersModified = false;
            if (m_realTimeData != null)
            {
                RuntimeRealTimeData[] runtimeBuffers = m_realTimeData.GetRuntimes();

                foreach (RuntimeRealTimeData rtData in runtimeBuffers)
                {
                    if (!m_managedBuffers.ContainsKey(rtData.Runtime))
                    {
                        m_managedBuffers[rtData.Runtime] = new RealTimeBufferData(rtData);
                        buffersModified = true;
                    }
                }

                ResourceRealTimeData resData = m_realTimeData.ResourceRealTimeData;
                if (resData != null)
                {
                    if (m_resourceBuffer == null)
                    {
                        m_resourceBuffer = new RealTimeBufferData(resData);
                        buffersModified = true;
                    }
                }
                else
                {
                    if (m_resourceBuffer != null)
                    {
                        m_resourceBuffer = null;
                        buffersModified = true;
                    }
                }
            }
            else
            {
                // Without data, everything is dropped. A change is reported only if something
                // existed before.
                buffersModified = m_managedBuffers.Count > 0 || m_resourceBuffer != null;

                m_managedBuffers.Clear();
                m_resourceBuffer = null;
            }

            return buffersModified;
        }

        private void InitAveragingData(RealTimeBufferData rtBuffer)
        {
            // The previous window size is kept before the window is recomputed.
            rtBuffer.m_nPrevAveragingReports = rtBuffer.m_nAveragingReports;
            rtBuffer.m_nAveragingReports = 0;
            rtBuffer.m_averagingTime = 0.0;

            // Index 0 or -1 has no earlier report to average against, so averaging stays disabled.
            if (rtBuffer.m_deltaIndex > 0)
            {
                double averagingtime = 1.0;
                TimeCollection reportTimes = rtBuffer.RealTimeData.AccumulatedReportTimes;
                // Limits the backward walk to reports still retained. For example, delta index 10
                // with base 9 allows at most one earlier report.
                int countMinOffset = rtBuffer.m_deltaIndex - reportTimes.LinearIndexBase;
                double currentReportTime = reportTimes[rtBuffer.m_deltaIndex];
                double timeDiff = 0.0;
                int nReports = 0;

                // Walks back until the span reaches one second. For example, times of 5.0 at the
                // delta index and 4.6, 4.1, 3.9 before it give spans 0.4, 0.9 and 1.1, so the walk
                // stops at 3 reports covering 1.1 s.
                while (timeDiff < averagingtime && nReports < countMinOffset)
                {
                    nReports++;
                    timeDiff = currentReportTime - reportTimes[rtBuffer.m_deltaIndex - nReports];
                }

                // A span under minAveragingTime, such as two reports 0.05 s apart, is rejected and
                // averaging stays off.
                if (timeDiff >= minAveragingTime)
                {
                    rtBuffer.m_nAveragingReports = nReports;
                    rtBuffer.m_averagingTime = timeDiff;
                }
            }

        }

        /// <summary>
        /// Returns null when the type has no row in the current list.
        /// </summary>
        internal CombinedRealTimeTypeEntry GetTypeEntry(ManagedType type)
        {
            this.m_combinedTypeEntries.TryGetValue(type, out CombinedRealTimeTypeEntry typeEntry);
            return typeEntry;
        }

        internal CombinedRealTimeResourceEntry GetResourceEntry(UnmanagedResource resource)
        {
            this.m_combinedResourceEntries.TryGetValue(resource, out CombinedRealTimeResourceEntry resourceEntry);

            return resourceEntry;
        }

        public IList<RealTimeComment> Comments
        {
            get
            {
                // Null rather than empty when no data is attached.
                if (this.m_realTimeData == null)
                    return null;

                return this.m_realTimeData.Comments;
            }
        }
    }
}
