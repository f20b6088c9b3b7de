/*
 * Maintains a combined list of per-type and per-resource real-time instance entries for a profiled
 * process, built from the process's real-time data and a managed execution-context filter.
 * Changing the process, filter, name provider or data source rebuilds everything through
 * UpdateAllRealTimeData. That rebuild recreates the per-runtime and resource buffers, sets their
 * report indices and averaging windows, refills the list and starts an asynchronous retrieval.
 * Incoming updates are gathered in a pending set and applied at most about every 500 ms through a
 * dispatcher timer, unless updates are suspended. Retrievals run as AsyncOp operations, and a
 * result is applied only while its op is still the current one. Live mode fetches changes since
 * the last report counts, while a set Time fetches a snapshot at that time after a short delay.
 */
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    #region combinedrealtimedataprovider
    #region CombinedRealTimeDataProvider
    public sealed class CombinedRealTimeDataProvider
    {
        /// <summary>
        /// Current data source; only replaced through the RealTimeData setter, which moves the
        /// update subscription and triggers a full rebuild.
        /// </summary>
        private ProcessRealTimeData m_realTimeData;
        /// <summary>
        /// Decides which execution contexts' entries enter the combined list; also handed to the
        /// entry provider when it is created.
        /// </summary>
        private ManagedExecutionContextFilter m_ecFilter;
        private ProfiledProcess process;
        /// <summary>
        /// Used to queue the process's change notifications so the data source is swapped on this
        /// context.
        /// </summary>
        private ISyncContextEx syncContext;
        /// <summary>
        /// Buffer for unmanaged resource data; null whenever the real-time data has no resource
        /// data.
        /// </summary>
        private RealTimeBufferData m_resourceBuffer;
        /// <summary>
        /// Nesting counter for Suspend/Resume; while positive, throttled updates do nothing, but
        /// new entries keep piling up in pendingNewEntries.
        /// </summary>
        private int suspendCount;
        /// <summary>
        /// Created from the process and filter in UpdateEntryProvider; null without real-time data,
        /// in which case BeginRetrieveEntries starts nothing.
        /// </summary>
        public RealTimeEntryProvider entryProvider;
        /// <summary>
        /// Set when a full rebuild is requested while rebuilds are suspended, so
        /// ResumeUpdateAllRealTimeData runs it once at the end.
        /// </summary>
        private bool hasPendingUpdateAllRealTimeData;
        private int updateAllRealTimeDataSuspendCount;
        /// <summary>
        /// UTC time of the last immediate update; its default value makes the first delayed update
        /// run at once.
        /// </summary>
        private DateTime timeLastEntriesCheck;
        /// <summary>
        /// One-shot timer for a throttled update that is already scheduled; null when none is
        /// pending.
        /// </summary>
        private DispatcherTimer entriesTimer;
        /// <summary>
        /// Report counts from the last applied result, passed back to GetLastEntriesAsync; zero
        /// asks for a full retrieval rather than changes since the previous one.
        /// </summary>
        private int lastUpdateDeltaCount;
        private int lastUpdateAveragingReportCount;
        /// <summary>
        /// The retrieval or name-resolution op now in flight; completion callbacks compare against
        /// it and drop results of ops that were cancelled or replaced.
        /// </summary>
        private AsyncOp updateEntriesOp;
        /// <summary>
        /// While a live retrieval runs, further non-forced live requests only set
        /// pendingRetrieveLast, and EndUpdateEntries then starts exactly one more.
        /// </summary>
        private bool isRetrievingLastEntries;
        private bool pendingRetrieveLast;
        private bool associateMemory;
        private NameProvider nameProvider = new NameProvider(SyntaxLanguage.CSharp, true);
        /// <summary>
        /// One buffer per runtime, keyed by runtime and filled by EnsureRuntimeBuffers.
        /// </summary>
        private Dictionary<ManagedRuntime, RealTimeBufferData> m_managedBuffers = new Dictionary<ManagedRuntime, RealTimeBufferData>(2);
        /// <summary>
        /// Flat list of every type and resource entry; the two dictionaries below index the same
        /// objects, and all three are cleared together in ClearRealTimeList.
        /// </summary>
        private BulkObservableCollection<AggregatedRealTimeInstanceSetEntry> m_allCombinedEntries = new BulkObservableCollection<AggregatedRealTimeInstanceSetEntry>();
        private Dictionary<ManagedType, AggregatedRealTimeTypeEntry> m_combinedTypeEntries = new Dictionary<ManagedType, AggregatedRealTimeTypeEntry>();
        private Dictionary<UnmanagedResource, AggregatedRealTimeResourceEntry> m_combinedResourceEntries = new Dictionary<UnmanagedResource, AggregatedRealTimeResourceEntry>();
        /// <summary>
        /// A set, so an entry reported several times before the next update is merged only once.
        /// </summary>
        private HashSet<RealTimeInstanceSetEntry> pendingNewEntries = new HashSet<RealTimeInstanceSetEntry>();
        private bool m_hasFullInstanceTracking = true;
        /// <summary>
        /// Ids met in retrieval results with no known metadata; placeholders are added to the
        /// process and the ids stay here until RetrieveUnitializedTypes resolves them.
        /// </summary>
        private HashSet<ManagedTypeId> uninitializedTypes = new HashSet<ManagedTypeId>();
        private HashSet<uint> uninitializedResources = new HashSet<uint>();

        public event EventHandler ExecutionContextFilterChanged;
        public event EventHandler RealTimeDataChanged;
        public event EventHandler BeginRealTimeDataUpdate;
        public event CombinedRealTimeDataChangedEventHandler RealTimeDataUpdated;

        public event EventHandler RealTimeBuffersChanged;

        /// <summary>
        /// Raised only when toggling an entry's Collect flag actually changed the session's
        /// collected set.
        /// </summary>
        public event EventHandler<CollectEntryChangedEventArgs> CollectEntryChanged;

        public event EventHandler HasStaleEntriesChanged;

        public NameProvider NameProvider
        {
            get { return nameProvider; }
            set
            {
                // Type entries receive the provider when created, so a new provider forces a full
                // rebuild to produce entries with the new names.
                if (nameProvider != value)
                {
                    nameProvider = value;
                    UpdateAllRealTimeData();
                }
            }
        }

        public bool HasStaleEntries
        {
            get { return hasStaleEntries; }
            private set
            {
                // Propagates the flag to every entry in the list before notifying, so listeners
                // see consistent entries.
                if (hasStaleEntries != value)
                {
                    hasStaleEntries = value;
                    foreach (AggregatedRealTimeInstanceSetEntry entry in m_allCombinedEntries)
                    {
                        entry.IsStale = value;
                    }
                    if (this.HasStaleEntriesChanged != null)
                        this.HasStaleEntriesChanged(this, EventArgs.Empty);
                }
            }
        }

        public CombinedRealTimeDataProvider(ISyncContextEx syncContext = null)
        {
            // The fallback is the context current at construction time, so the object should be
            // built on the thread that must receive its updates.
            this.syncContext = syncContext ?? SyncContextEx.Current;
        }

        public ProfiledProcess Process
        {
            get { return process; }
            set
            {
                if (process != value)
                {
                    // Unsubscribes from the old process before replacing it, so its change events
                    // no longer swap the data source; assigning RealTimeData below triggers the
                    // full rebuild.
                    if (process != null)
                        process.RealTimeDataChanged -= process_RealTimeDataChanged;

                    process = value;

                    if (process != null)
                    {
                        this.RealTimeData = process.RealTimeData;

                        process.RealTimeDataChanged += process_RealTimeDataChanged;
                    }
                    else
                    {
                        this.RealTimeData = null;
                    }
                }
            }
        }

        #region Suspension

        public void Suspend()
        {
            // Each call must be matched by a Resume; nested calls are allowed.
            ++suspendCount;
        }

        public void Resume()
        {
            --suspendCount;
            // Only the Resume that brings the count back to zero applies the entries gathered
            // while suspended.
            if (suspendCount == 0)
            {
                UpdateRealTimeData();
            }
        }

        #endregion

        #region RealTimeData

        private void process_RealTimeDataChanged(object sender, EventArgs e)
        {
            // Queued on the sync context so the swap happens there; this.process is read when the
            // action runs, so a process change in between uses the newer process.
            this.syncContext.BeginInvokeAlways(() =>
            {
                if (this.process != null)
                {
                    this.RealTimeData = this.process.RealTimeData;
                }
                else
                {
                    this.RealTimeData = null;
                }
            });

        }

        public ProcessRealTimeData RealTimeData
        {
            get { return m_realTimeData; }
            private set
            {
                if (m_realTimeData != value)
                {
                    // Teardown order: detach, stop the timer and cancel any op before swapping, so
                    // nothing scheduled for the old data can apply to the new one.
                    if (m_realTimeData != null)
                        m_realTimeData.RealTimeDataUpdated -= realTimeData_RealTimeDataUpdated;

                    if (entriesTimer != null)
                    {
                        entriesTimer.Stop();
                        entriesTimer = null;
                    }

                    this.CancelAsyncUpdateEntries();

                    this.HasStaleEntries = true;
                    m_realTimeData = value;
                    // A new data source always returns to live mode; the previous Time no longer
                    // applies.
                    m_bufferTime = null;

                    if (m_realTimeData != null)
                    {
                        m_realTimeData.RealTimeDataUpdated += new RealTimeDataChangedEventHandler(realTimeData_RealTimeDataUpdated);
                    }

                    // Rebuild runs before the change events, so handlers see the new list and
                    // buffers.
                    UpdateAllRealTimeData();

                    if (this.RealTimeDataChanged != null)
                        this.RealTimeDataChanged(this, EventArgs.Empty);

                    if (this.RealTimeBuffersChanged != null)
                        this.RealTimeBuffersChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Minimum spacing between throttled updates in DelayUpdateRealTimeData.
        /// </summary>
        private static readonly TimeSpan TimeBetweenUpdates = TimeSpan.FromMilliseconds(500);

        public ManagedExecutionContextFilter ExecutionContextFilter
        {
            get { return m_ecFilter; }
            // Only set through SetProcessAndFilter.
            private set
            {
                if (m_ecFilter != value)
                {
                    m_ecFilter = value;

                    UpdateAllRealTimeData();

                    if (this.ExecutionContextFilterChanged != null)
                        this.ExecutionContextFilterChanged(this, EventArgs.Empty);
                }
            }
        }

        public void SetProcessAndFilter(ProfiledProcess process, ManagedExecutionContextFilter filter)
        {
            // Suspending rebuilds turns the process change and the filter change into one rebuild
            // instead of two; finally ensures the resume even if a setter throws.
            this.SuspendUpdateAllRealTimeData();
            try
            {
                this.Process = process;
                this.ExecutionContextFilter = filter;
            }
            finally
            {
                this.ResumeUpdateAllRealTimeData();
            }
        }

        private void SuspendUpdateAllRealTimeData()
        {
            this.updateAllRealTimeDataSuspendCount++;
        }

        private void ResumeUpdateAllRealTimeData()
        {
            this.updateAllRealTimeDataSuspendCount--;

            // Runs the deferred rebuild only at the outermost resume and only if a setter asked
            // for one.
            if (this.updateAllRealTimeDataSuspendCount == 0 && this.hasPendingUpdateAllRealTimeData)
            {
                this.UpdateAllRealTimeData();
            }
        }

        private void UpdateAllRealTimeData()
        {
            // While suspended, only the request is remembered.
            if (this.updateAllRealTimeDataSuspendCount > 0)
            {
                this.hasPendingUpdateAllRealTimeData = true;
                return;
            }

            this.hasPendingUpdateAllRealTimeData = false;

            // Buffers are dropped and recreated so InitBufferData starts from fresh buffers for
            // the current data.
            m_managedBuffers.Clear();
            m_resourceBuffer = null;

            pendingNewEntries.Clear();

            EnsureRuntimeBuffers();
            InitBufferData();
            // Zero counts make the next live retrieval a full one instead of a delta against the
            // old data.
            this.lastUpdateDeltaCount = 0;
            this.lastUpdateAveragingReportCount = 0;

            // Provider must exist before BeginRetrieveEntries below, which starts nothing when it
            // is null.
            UpdateEntryProvider();

            // Computed before InitRealTimeList because AddCombinedTypeEntry passes it to every new
            // type entry.
            m_hasFullInstanceTracking = (m_realTimeData == null) ? true : (m_realTimeData.Session.InstanceTracking == InstanceTracking.Full);

            this.InitRealTimeList();
            // Forced, so a live retrieval already running for the old state is cancelled rather
            // than only marked pending.
            this.BeginRetrieveEntries(false, true);
        }

        void UpdateEntryProvider()
        {
            if (m_realTimeData != null)
            {
                // Recreated on every rebuild so it reflects the current process and filter.
                RealTimeEntryProvider provider = RealTimeEntryProvider.Create(this.process, this.ExecutionContextFilter);
                entryProvider = provider;
            }
            else
                entryProvider = null;
        }

        /// <summary>
        /// Gets all entries, including entries that hasn't been reported yet.
        /// </summary>
        /// <remarks>Including an entry in list or not does not depend on the buffer time</remarks>
        internal IList<AggregatedRealTimeInstanceSetEntry> AllCombinedEntries
        {
            get { return m_allCombinedEntries; }
        }

        /// <summary>
        /// Same list as AllCombinedEntries, exposed through the non-generic interface.
        /// </summary>
        internal IList AllCombinedEntriesList
        {
            get { return m_allCombinedEntries; }
        }

        void realTimeData_RealTimeDataUpdated(object sender, RealTimeDataChangedEventArgs e)
        {
            // Routed through the throttled path so bursts of updates are merged.
            this.DelayUpdateRealTimeData(e.NewEntries);
        }


        private void UpdateRealTimeData()
        {
            // Does nothing while suspended; Resume calls this again once the count reaches zero.
            if (this.suspendCount > 0)
                return;

            // In live mode on an active session, each update also asks for fresh aggregated data;
            // a request made during a running retrieval is merged through pendingRetrieveLast.
            if (this.process?.Session as ActiveSession != null && !m_bufferTime.HasValue)
                BeginRetrieveEntries(false, false);

            // New runtimes can appear during a session, so buffers are checked before merging
            // entries that may refer to them.
            bool buffersChanged = EnsureRuntimeBuffers();

            UpdateEntries(this.pendingNewEntries);
            // Cleared only after merging, so entries that arrived while suspended or throttled are
            // applied exactly once.
            this.pendingNewEntries.Clear();

            if (buffersChanged && RealTimeBuffersChanged != null)
                RealTimeBuffersChanged(this, EventArgs.Empty);
        }


        private void DelayUpdateRealTimeData(ICollection<RealTimeInstanceSetEntry> newEntries)
        {
            if (newEntries != null)
            {
                // Entries are recorded before the suspend check so nothing is lost while
                // suspended.
                foreach (var entry in newEntries)
                {
                    pendingNewEntries.Add(entry);
                }
            }

            if (this.suspendCount > 0)
                return;

            // Example: last check 200 ms ago gives 300 ms to wait, so a timer with a 300 ms
            // interval is created; if 600 ms had passed the value is negative and the update runs
            // at once.
            TimeSpan timeFromLastUpdate = DateTime.UtcNow - this.timeLastEntriesCheck;
            TimeSpan timeToNextUpdate = TimeBetweenUpdates - timeFromLastUpdate;

            if (timeToNextUpdate.Ticks <= 0)
            {
                // Time is up. Allow new update (and stop an existing timer)

                // Timer or not, retrieve new data.
                if (entriesTimer != null)
                {
                    entriesTimer.Stop();
                    entriesTimer = null;
                }

                // Only the immediate path records the time; a timer-driven update does not move
                // it.
                timeLastEntriesCheck = DateTime.UtcNow;
                UpdateRealTimeData();
            }
            else
            {
                if (this.entriesTimer == null)
                {
                    entriesTimer = new DispatcherTimer();
                    entriesTimer.Interval = timeToNextUpdate;
                    entriesTimer.Tick += (s, e) =>
                    {
                        // The timer is stopped and dropped first so it fires once and the next
                        // delayed call can schedule a new one.
                        if (entriesTimer != null)
                        {
                            entriesTimer.Stop();
                            entriesTimer = null;
                        }

                        UpdateRealTimeData();
                    };
                    entriesTimer.Start();
                }
                else
                {
                    // Timer is already running. Do nothing...
                }
            }
        }

        private void BeginRetrieveEntries(bool delay, bool forceUpdate)
        {
            // A live request during a running live retrieval is deferred unless forced; historical
            // requests always replace the current op.
            if (!m_bufferTime.HasValue && this.isRetrievingLastEntries && !forceUpdate)
            {
                this.pendingRetrieveLast = true;
                return;
            }

            // Cancels whatever op is current before starting a new one, so only the newest
            // request's result is applied.
            this.CancelAsyncUpdateEntries();

            RealTimeEntryProvider provider = this.entryProvider;

            if (provider != null)
            {
                // Captured into locals so the background op uses the values from the time of the
                // request.
                double averagingTime = this.AveragingTime;
                bool associateMemory = this.AssociateMemory;

                AsyncOp<FullAggregatedRealTimeData> getEntriesOp;
                if (!m_bufferTime.HasValue)
                {
                    isRetrievingLastEntries = true;

                    // A forced live retrieval asks for everything again rather than changes since
                    // the last report.
                    if (forceUpdate)
                    {
                        this.lastUpdateDeltaCount = 0;
                        this.lastUpdateAveragingReportCount = 0;
                    }

                    getEntriesOp = AsyncOp.Execute<FullAggregatedRealTimeData>((opInfo) =>
                    {
                        return provider.GetLastEntriesAsync(
                            this.lastUpdateDeltaCount,
                            averagingTime,
                            this.lastUpdateAveragingReportCount,
                            associateMemory,
                            opInfo
                        );
                    });

                    // Live results are changes to apply on top of the existing entries, so entries
                    // missing from the result are kept.
                    this.HandleRetrieveEntriesOp(getEntriesOp, false);
                }
                else
                {
                    double reportTime = m_bufferTime.Value;
                    // The snapshot for the new time has not arrived yet, so entries are flagged
                    // stale right away.
                    this.HasStaleEntries = true;

                    getEntriesOp = AsyncOp.Execute<FullAggregatedRealTimeData>(async (opInfo) =>
                    {
                        return await Task.Run(async () =>
                        {
                            // The wait lets rapid Time changes, each cancelling the previous op,
                            // end with only the last one querying; remote providers wait longer.
                            int delayTime = provider.IsRemote ? 500 : 200;

                            await Task.Delay(delayTime);

                            // A request cancelled during the wait returns null instead of querying
                            // the provider.
                            if (opInfo.IsCancelled)
                                return null;

                            FullAggregatedRealTimeData result = await provider.GetEntriesAtAsync(reportTime, averagingTime, associateMemory, opInfo);

                            return result;
                        });
                    });

                    // A snapshot result is applied with reset, so entries without data at that
                    // time are cleared.
                    HandleRetrieveEntriesOp(getEntriesOp, true);
                }
            }
        }

        void HandleRetrieveEntriesOp(AsyncOp<FullAggregatedRealTimeData> op, bool reset)
        {
            // Becomes the current op; the callback below checks this field so a result from an op
            // replaced meanwhile is ignored.
            updateEntriesOp = op;

            op.GetResult((res) =>
            {
                if (op == this.updateEntriesOp)
                {
                    this.updateEntriesOp = null;

                    // Without a result (for example a cancelled op), only the retrieval flags are
                    // cleared and HasStaleEntries keeps its value.
                    if (res.HasResult)
                    {
                        EventHandler handler = this.BeginRealTimeDataUpdate;
                        if (handler != null)
                        {
                            handler(this, EventArgs.Empty);
                        }

                        ApplyChangedEntries(res.Result, reset);

                        var handler2 = this.RealTimeDataUpdated;
                        if (handler2 != null)
                        {
                            handler2(this, new CombinedRealTimeDataChangedEventArgs(null));
                        }

                        // Unknown ids from this result are resolved by a second op before
                        // EndUpdateEntries, so entries stay stale until their names are fixed.
                        if (this.uninitializedTypes.Count > 0 || this.uninitializedResources.Count > 0)
                        {
                            AsyncOp typesOp = AsyncOp.Execute((opInfo) =>
                            {
                                return this.RetrieveUnitializedTypes(opInfo);
                            });

                            // Replacing the current op means a retrieval started meanwhile cancels
                            // this name resolution instead of racing with it.
                            updateEntriesOp = typesOp;

                            typesOp.GetResult(typesRes => 
                            {
                                if (typesOp == this.updateEntriesOp)
                                {
                                    this.updateEntriesOp = null;

                                    if (res.HasResult)
                                    {
                                        // Update names
                                        UpdateNames();

                                        EndUpdateEntries();
                                    }
                                    else
                                    {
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

        private void UpdateNames()
        {
            // No need to Clear names/compoundNames as UpdateEntries 
            // should not affect names or compoundNames, and 
            // those will have been cleared in Reset.

            foreach (var item in m_combinedTypeEntries.Values)
            {
                // Recomputes names after RetrieveUnitializedTypes filled in metadata for
                // placeholder types and resources.
                item.UpdateName(this.NameProvider);
            }

            foreach (var item in m_combinedResourceEntries.Values)
            {
                item.UpdateName();
            }
        }

        private void EndUpdateEntries()
        {
            // When another live retrieval was requested meanwhile, it is started and
            // HasStaleEntries keeps its value until that one finishes.
            if (pendingRetrieveLast)
            {
                // Another retrieve has been requested while retrieving.
                // Update now.
                isRetrievingLastEntries = false;
                // Flags are cleared before the call so BeginRetrieveEntries starts a new op
                // instead of deferring again.
                pendingRetrieveLast = false;
                BeginRetrieveEntries(true, false);
            }
            else
            {
                // All requested data has been applied, so entries are no longer stale.
                this.HasStaleEntries = false;
                isRetrievingLastEntries = false;
                pendingRetrieveLast = false;
            }
        }

        async Task RetrieveUnitializedTypes(OpInfoToken opInfo)
        {
            if (this.uninitializedTypes.Count > 0 || this.uninitializedResources.Count > 0)
            {
                RealTimeEntryProvider provider = this.entryProvider;
                // Snapshots the sets so ids added while awaiting are not removed; they stay for a
                // later pass.
                var uninitializedTypesArray = this.uninitializedTypes.ToArray();
                var uninitializedResourcesArray = this.uninitializedResources.ToArray();

                await provider.UpdateUninitializedTypeNames(uninitializedTypesArray, uninitializedResourcesArray, opInfo);

                // Ids are removed only when the op gets past this check, so after a cancel they
                // remain for a later retry.
                opInfo.CheckCancelled();

                foreach (ManagedTypeId uninitializedTypesId in uninitializedTypesArray)
                {
                    this.uninitializedTypes.Remove(uninitializedTypesId);
                }
                foreach (uint uninitializedResourceId in uninitializedResourcesArray)
                {
                    this.uninitializedResources.Remove(uninitializedResourceId);
                }
            }
        }

        #endregion

        void CancelAsyncUpdateEntries()
        {
            // The cancelled op's callback will no longer match updateEntriesOp and cannot clear
            // the flags, so they are cleared here.
            if (this.updateEntriesOp != null)
            {
                this.pendingRetrieveLast = false;
                this.isRetrievingLastEntries = false;
                this.updateEntriesOp.Cancel();
                this.updateEntriesOp = null;
            }
        }

        private static async Task<FullAggregatedRealTimeData> DelayedGetEntriesAtAsync(RealTimeEntryProvider provider, double reportTime, double averagingTime, bool associateMemory, OpInfoToken opInfo)
        {
            // Waits 200 ms, honouring the op's cancellation token, then fetches entries at the
            // given report time.
            await Task.Delay(200, opInfo.CancellationToken);

            return await provider.GetEntriesAtAsync(reportTime, averagingTime, associateMemory, opInfo);
        }

        #region Apply entries

        private void ApplyChangedEntries(FullAggregatedRealTimeData combinedRealTimeData, bool reset)
        {
            HashSet<AggregatedRealTimeInstanceSetEntry> affectedEntries = null;

            // With reset, the entries touched by this result are collected so all others can be
            // cleared afterwards.
            if (reset)
            {
                affectedEntries = new HashSet<AggregatedRealTimeInstanceSetEntry>();
            }

            foreach (AggregatedRealTimeTypeData typeData in combinedRealTimeData.TypeEntries)
            {
                ManagedTypeId typeId = typeData.TypeId;

                ManagedType type = this.process.GetManagedType(typeId);

                // Unknown type ids get a placeholder type so an entry can be created now; the id
                // is kept for name resolution.
                if (type == null)
                {
                    type = process.AddUnitializedManagedType(typeId);
                    this.uninitializedTypes.Add(typeId);
                }

                // Gets the existing entry or creates and lists a new one.
                AggregatedRealTimeTypeEntry typeEntry = AddCombinedTypeEntry(type);

                typeEntry.Update(typeData, reset);

                if (affectedEntries != null)
                {
                    affectedEntries.Add(typeEntry);
                }
            }

            // Resource data may be absent; then only type entries are updated.
            if (combinedRealTimeData.ResourceEntries != null)
            {
                foreach (AggregatedRealTimeResourceData resourceData in combinedRealTimeData.ResourceEntries)
                {
                    uint resourceId = resourceData.ResourceId;
                    UnmanagedResource resource = this.process.GetUnmanagedResource(resourceId);
                    if (resource == null)
                    {
                        resource = process.AddUnitializedUnmanagedResource(resourceId);
                        this.uninitializedResources.Add(resourceId);
                    }

                    AggregatedRealTimeResourceEntry resourceEntry = AddCombinedResourceEntry(resource);

                    resourceEntry.Update(resourceData, reset);

                    if (affectedEntries != null)
                    {
                        affectedEntries.Add(resourceEntry);
                    }
                }
            }

            // For a snapshot, every entry not present in it is reset, so types with no data at
            // that time show none.
            if (affectedEntries != null)
            {
                foreach (var item in m_combinedTypeEntries.Values)
                {
                    if (!affectedEntries.Contains(item))
                        item.Reset();
                }

                foreach (var item in m_combinedResourceEntries.Values)
                {
                    if (!affectedEntries.Contains(item))
                        item.Reset();
                }
            }

            // Update so that they will be the same next time
            lastUpdateDeltaCount = combinedRealTimeData.ReportCount;
            // Stored so the next live retrieval asks only for changes after these reports.
            this.lastUpdateAveragingReportCount = combinedRealTimeData.AveragingReportsCount;
        }

        #endregion

        #region Time

        /// <summary>
        /// Null means live mode; otherwise the report time being viewed, compared against
        /// ReportTimes.
        /// </summary>
        private double? m_bufferTime;

        public double? Time
        {
            get { return m_bufferTime; }
            set
            {
                // Between two values, changes under 0.5 are ignored: 10.0 to 10.3 does nothing,
                // 10.0 to 10.6 retrieves; switching between null and a value always counts.
                if ((m_bufferTime.HasValue && value.HasValue)
                    ? Math.Abs(m_bufferTime.Value - value.Value) >= 0.5
                    : (m_bufferTime != value))
                {
                    m_bufferTime = value;
                    // Report counts are zeroed so the retrieval is not treated as a delta against
                    // the previous time.
                    lastUpdateAveragingReportCount = 0;
                    lastUpdateDeltaCount = 0;
                    BeginRetrieveEntries(true, false);
                }
            }
        }

        #endregion

        #region Buffer Init
        void InitBufferData()
        {
            if (m_realTimeData != null)
            {
                int deltaIndex;
                // Historical mode uses the last report at or before the viewed time; live mode
                // uses the newest report.
                if (m_bufferTime.HasValue)
                    deltaIndex = FindFirstLowerOrEqual(m_realTimeData.ReportTimes, m_bufferTime.Value);
                else
                    deltaIndex = m_realTimeData.ReportTimes.TotalCount - 1;

                foreach (RealTimeBufferData rtBuffer in m_managedBuffers.Values)
                {
                    rtBuffer.m_deltaIndex = deltaIndex;
                    if (m_bufferTime.HasValue)
                    {
                        RuntimeRealTimeData runtimeData = rtBuffer.RealTimeData as RuntimeRealTimeData;
                        if (runtimeData != null)
                        {
                            // The last GC and full GC reports whose report index is at or before
                            // deltaIndex.
                            rtBuffer.m_gcIndex = FindFirstLowerEqual(runtimeData.GcReportIndices, deltaIndex);
                            rtBuffer.m_fullGcIndex = FindFirstLowerEqual(runtimeData.FullGcReportIndices, deltaIndex);
                        }
                        rtBuffer.m_isLiveData = false;
                    }
                    else
                    {
                        RuntimeRealTimeData runtimeData = rtBuffer.RealTimeData as RuntimeRealTimeData;
                        if (runtimeData != null)
                        {
                            // Live mode points at the newest GC and full GC reports.
                            rtBuffer.m_gcIndex = runtimeData.GcReports.ExpandedTotalCount - 1;
                            rtBuffer.m_fullGcIndex = runtimeData.FullGcReports.ExpandedTotalCount - 1;
                        }
                        rtBuffer.m_isLiveData = true;
                    }
                    // Marks both GC positions as changed so they are refreshed after every
                    // rebuild.
                    rtBuffer.m_gcChanged = true;
                    rtBuffer.m_fullGcChanged = true;
                    this.InitAveragingData(rtBuffer);
                }

                // The resource buffer gets the same report index but no GC indices.
                if (this.m_resourceBuffer != null)
                {
                    m_resourceBuffer.m_deltaIndex = deltaIndex;
                    if (m_bufferTime.HasValue)
                    {
                        m_resourceBuffer.m_isLiveData = !m_bufferTime.HasValue;
                    }
                    this.InitAveragingData(m_resourceBuffer);
                }
            }

        }

        /// <summary>
        /// Returns the index of the last element not greater than value within LinearIndexBase
        /// through TotalCount - 1, or -1 when the range is empty or every element is greater; data
        /// must be ascending. Example: 1, 2, 4, 8 at indices 0 to 3 and value 5: mid 1 gives left
        /// 1, mid 2 gives left 2, the gap is 1, so 2 is returned.
        /// </summary>
        static int FindFirstLowerOrEqual(HistoryBuffer<double> data, double value)
        {
            int left = data.LinearIndexBase;
            int right = data.TotalCount - 1;

            if (right < left)
                return -1;

            // Checking both ends first guarantees data[left] <= value < data[right] during the
            // loop.
            if (data[right] <= value)
                return right;

            if (data[left] > value)
                return -1;


            // Binary search
            do
            {
                // Left stays at or below value and right above it until they are adjacent, so left
                // is the answer when no exact match is found.
                int mid = (left + right) / 2;
                double midValue = data[mid];
                if (midValue > value)
                {
                    // Was to the right
                    right = mid;
                }
                else if (midValue < value)
                {
                    // Was to the left
                    left = mid;
                }
                else
                {
                    return mid;
                }

            } while (right - left > 1);

            return left;
        }

        /// <summary>
        /// Integer version of the same search, used for GC report indices. Example: 3, 7, 12 and
        /// value 10 returns the index of 7.
        /// </summary>
        static int FindFirstLowerEqual(HistoryBuffer<int> data, int value)
        {
            int left = data.LinearIndexBase;
            int right = data.TotalCount - 1;

            if (right < left)
                return -1;

            if (data[right] <= value)
                return right;

            if (data[left] > value)
                return -1;

            // Binary search
            do
            {
                int mid = (left + right) / 2;
                double midValue = data[mid];
                if (midValue > value)
                {
                    // Was to the right
                    right = mid;
                }
                else if (midValue < value)
                {
                    // Was to the left
                    left = mid;
                }
                else
                {
                    return mid;
                }

            } while (right - left > 1);

            return left;
        }
        #endregion

        private bool hasStaleEntries;

        public bool IsLiveData
        {
            get { return !m_bufferTime.HasValue; }
        }

        /// <summary>
        /// Default averaging time, passed to the provider with each retrieval.
        /// </summary>
        private double averagingTime = 1.0;



        public double AveragingTime
        {
            get { return averagingTime; }
            set
            {
                // Restarts retrieval without forcing, so in live mode with a running retrieval the
                // change waits for it to finish.
                if (averagingTime != value)
                {
                    averagingTime = value;
                    BeginRetrieveEntries(true, false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a bool that indicates whether old memory entries are associated with types or not using type tracking.
        /// </summary>
        public bool AssociateMemory
        {
            get { return associateMemory; }
            set
            {
                // Forced, so a running live retrieval is cancelled and restarted with the new
                // setting.
                if (associateMemory != value)
                {
                    associateMemory = value;
                    BeginRetrieveEntries(false, true);
                }
            }
        }

        internal RealTimeBufferData GetRuntimeBufferData(ManagedRuntime runtime)
        {
            // Null when no buffer exists for that runtime.
            m_managedBuffers.TryGetValue(runtime, out RealTimeBufferData result);
            return result;
        }

        internal RealTimeBufferData ResourceBufferData
        {
            get { return m_resourceBuffer; }
        }

        #region Other data buffers

        /// <summary>
        /// Rebuilds the list from the current entries of the data; the filter is applied again in
        /// UpdateEntries.
        /// </summary>
        void InitRealTimeList()
        {
            this.ClearRealTimeList();
            EnsureRuntimeBuffers();

            if (m_realTimeData != null)
            {
                var entries = this.m_realTimeData.GetCurrentEntries(this.m_ecFilter);
                UpdateEntries(entries);
            }
        }

        private void ClearRealTimeList()
        {
            // Unsubscribes before clearing so entries no longer listed cannot change the session's
            // collected sets.
            foreach (var combinedEntry in m_allCombinedEntries)
            {
                combinedEntry.CollectChanged -= combinedEntry_CollectChanged;
            }

            m_allCombinedEntries.Clear();

            m_combinedTypeEntries.Clear();
            m_combinedResourceEntries.Clear();
        }

        /// <summary>
        /// Merges raw entries into combined ones: type entries by their managed type with their
        /// runtime buffer, resource entries by resource with the resource buffer; entries outside
        /// the filter are skipped.
        /// </summary>
        void UpdateEntries(ICollection<RealTimeInstanceSetEntry> entries)
        {
            ManagedExecutionContextFilter filter = m_ecFilter;

            // Notifications are suspended during the merge and resumed in finally, so an exception
            // cannot leave them suspended.
            m_allCombinedEntries.SuspendNotifications();

            try
            {
                foreach (var item in entries)
                {
                    if (filter.IsIncluded(item.ExecutionContext))
                    {
                        RealTimeTypeEntry typeEntry = item as RealTimeTypeEntry;

                        if (typeEntry != null)
                        {
                            var runtime = GetRuntimeBufferData(typeEntry.ExecutionContext);
                            AggregatedRealTimeTypeEntry combEntry;

                            if (!m_combinedTypeEntries.TryGetValue(typeEntry.Type, out combEntry))
                            {
                                ManagedType type = typeEntry.Type;
                                combEntry = AddCombinedTypeEntry(type);
                            }

                            combEntry.Add(typeEntry, runtime);
                        }
                        else
                        {
                            RealTimeResourceEntry resourceEntry = item as RealTimeResourceEntry;

                            if (resourceEntry != null)
                            {
                                RealTimeBufferData rtData = this.m_resourceBuffer;
                                AggregatedRealTimeResourceEntry combEntry;

                                if (!m_combinedResourceEntries.TryGetValue(resourceEntry.Resource, out combEntry))
                                {
                                    // The collected state of a new entry comes from the data's
                                    // current collected set.
                                    bool collected = m_realTimeData.IsCollectedResource(resourceEntry.Resource);

                                    combEntry = new AggregatedRealTimeResourceEntry(
                                        resourceEntry.Resource,
                                        collected);
                                    combEntry.CollectChanged += new EventHandler(combinedEntry_CollectChanged);
                                    m_combinedResourceEntries.Add(resourceEntry.Resource, combEntry);
                                    combEntry.Add(resourceEntry, rtData);
                                    m_allCombinedEntries.Add(combEntry);
                                }
                                else
                                {
                                    combEntry.Add(resourceEntry, rtData);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                m_allCombinedEntries.ResumeNotifications(true);
            }
        }

        /// <summary>
        /// Gets or creates the entry for a type; requires real-time data to be set, since the
        /// collected flag is read from it.
        /// </summary>
        AggregatedRealTimeTypeEntry AddCombinedTypeEntry(ManagedType type)
        {
            AggregatedRealTimeTypeEntry combEntry;
            if (!m_combinedTypeEntries.TryGetValue(type, out combEntry))
            {
                bool collected = m_realTimeData.IsCollectedType(type);

                // The current count is the index the entry takes once appended below.
                combEntry = new AggregatedRealTimeTypeEntry(type, collected, m_hasFullInstanceTracking, m_allCombinedEntries.Count, this.nameProvider);
                combEntry.CollectChanged += new EventHandler(combinedEntry_CollectChanged);
                m_combinedTypeEntries.Add(type, combEntry);
                m_allCombinedEntries.Add(combEntry);
            }
            return combEntry;
        }

        AggregatedRealTimeResourceEntry AddCombinedResourceEntry(UnmanagedResource type)
        {
            AggregatedRealTimeResourceEntry combEntry;
            if (!m_combinedResourceEntries.TryGetValue(type, out combEntry))
            {
                bool collected = m_realTimeData.IsCollectedResource(type);

                combEntry = new AggregatedRealTimeResourceEntry(type, collected);
                combEntry.CollectChanged += new EventHandler(combinedEntry_CollectChanged);
                m_combinedResourceEntries.Add(type, combEntry);

                m_allCombinedEntries.Add(combEntry);
            }
            return combEntry;
        }

        /// <summary>
        /// Keeps the session's collected sets in step with an entry's Collect flag, by type name
        /// for types and by full name for resources; nothing happens when the session has no
        /// real-time data.
        /// </summary>
        void combinedEntry_CollectChanged(object sender, EventArgs e)
        {
            var activeSes = process.Session.RealTimeData;
            if (activeSes != null)
            {
                AggregatedRealTimeInstanceSetEntry customDataEntry = (AggregatedRealTimeInstanceSetEntry)sender;

                bool changed = false;
                AggregatedRealTimeTypeEntry typeEntry = customDataEntry as AggregatedRealTimeTypeEntry;

                if (typeEntry != null)
                {
                    if (typeEntry.Collect)
                        changed = activeSes.AddCollectedType(typeEntry.Type.TypeName);
                    else
                        changed = activeSes.RemoveCollectedType(typeEntry.Type.TypeName);
                }
                else
                {
                    AggregatedRealTimeResourceEntry resourceEntry = customDataEntry as AggregatedRealTimeResourceEntry;

                    if (resourceEntry.Collect)
                        changed = activeSes.AddCollectedResource(resourceEntry.Resource.FullName);
                    else
                        changed = activeSes.RemoveCollectedResource(resourceEntry.Resource.FullName);
                }

                // The event fires only when the session's set actually changed, so repeated
                // toggles to the same state stay silent.
                if (changed)
                    OnCollectEntryChanged(customDataEntry);
            }
        }

        private void OnCollectEntryChanged(AggregatedRealTimeInstanceSetEntry instanceSetEntry)
        {
            var temp = this.CollectEntryChanged;
            if (temp != null)
                temp(this, new CollectEntryChangedEventArgs(instanceSetEntry));
        }

        #endregion

        #region Runtime buffers
        /// <summary>
        /// Returns true when a buffer was added or removed, which UpdateRealTimeData turns into
        /// RealTimeBuffersChanged.
        /// </summary>
        private bool EnsureRuntimeBuffers()
        {
            bool bufferChanged = false;

            if (m_realTimeData != null)
            {
                // Adds buffers for runtimes not yet seen; while data is set, runtime buffers are
                // only added, never removed.
                foreach (RuntimeRealTimeData runtimeData in m_realTimeData.GetRuntimes())
                {
                    if (!m_managedBuffers.ContainsKey(runtimeData.Runtime))
                    {
                        m_managedBuffers[runtimeData.Runtime] = new RealTimeBufferData(runtimeData);
                        bufferChanged = true;
                    }
                }

                var ecData = m_realTimeData.ResourceRealTimeData;
                if (ecData != null)
                {
                    if (m_resourceBuffer == null)
                    {
                        m_resourceBuffer = new RealTimeBufferData(ecData);
                        bufferChanged = true;
                    }
                }
                else
                {
                    if (m_resourceBuffer != null)
                    {
                        m_resourceBuffer = null;
                        bufferChanged = true;
                    }
                }
            }
            else
            {
                // Without data, everything is dropped, and the change is reported only if
                // something existed.
                bufferChanged = m_managedBuffers.Count > 0 || m_resourceBuffer != null;
                m_managedBuffers.Clear();
                m_resourceBuffer = null;
            }

            return bufferChanged;
        }
        #endregion

        #region AveragingTimes

        const double MinAveragingTime = 0.1;

        void InitAveragingData(RealTimeBufferData rtBuffer)
        {
            // The previous count is kept before the window is recomputed.
            rtBuffer.m_nPrevAveragingReports = rtBuffer.m_nAveragingReports;
            rtBuffer.m_nAveragingReports = 0;
            rtBuffer.m_averagingTime = 0;

            // At index 0 or below there is no earlier report to average over, so the window stays
            // empty.
            if (rtBuffer.m_deltaIndex > 0)
            {
                // A fixed 1.0 window is used here; the AveragingTime property is not involved.
                const double averagingTime = 1.0;

                TimeCollection reportTimes = rtBuffer.RealTimeData.AccumulatedReportTimes;
                // Caps the walk so it never reads before the first retained report.
                int remaining = rtBuffer.m_deltaIndex - reportTimes.LinearIndexBase;
                double reportTime = reportTimes[rtBuffer.m_deltaIndex];
                double actualAveragingTime = 0;

                int reportCount = 0;
                // Walks back one report at a time until the span reaches the window. Example:
                // times 8.9, 9.2, 9.5, 9.8, 10.1 ending at deltaIndex give spans 0.3, 0.6, 0.9,
                // 1.2, stopping at 4 reports over 1.2.
                while (actualAveragingTime < averagingTime && reportCount < remaining)
                {
                    reportCount++;
                    actualAveragingTime = reportTime - reportTimes[rtBuffer.m_deltaIndex - reportCount];
                }

                // A span shorter than 0.1 is too short to average over, so the buffer keeps zero
                // reports.
                if (actualAveragingTime >= MinAveragingTime)
                {
                    rtBuffer.m_nAveragingReports = reportCount;
                    rtBuffer.m_averagingTime = actualAveragingTime;
                }
            }
        }
        #endregion

        internal AggregatedRealTimeTypeEntry GetTypeEntry(ManagedType type)
        {
            // Null when the type has no combined entry.
            m_combinedTypeEntries.TryGetValue(type, out AggregatedRealTimeTypeEntry typeEntry);
            return typeEntry;
        }

        internal AggregatedRealTimeResourceEntry GetResourceEntry(UnmanagedResource resource)
        {
            m_combinedResourceEntries.TryGetValue(resource, out AggregatedRealTimeResourceEntry resourceEntry);
            return resourceEntry;
        }

        public IList<RealTimeComment> Comments
        {
            get
            {
                // Null when no real-time data is set.
                if (m_realTimeData == null)
                    return null;

                return m_realTimeData.Comments;
            }
        }

    }
    #endregion
#endregion
}
