/*
 * Runs a profiling session hosted by a remote agent and keeps a local mirror of it up to date.
 * Start, stop, snapshot and peak-snapshot requests go to the agent's session service through
 * Begin/End pairs wrapped as tasks, and most of them then wait on the remote operation for its
 * result. Each returned SessionSyncData goes through SyncIncrementalData, which applies it only
 * when its change count is newer than IntSyncVersion. When the agent reports Stopped, the session
 * is held as Stopping while one caller halts the real-time updaters, downloads the final data and
 * optionally saves, then marks it Stopped and completes stopTaskSource. While real-time collection
 * runs, nested updater classes poll the real-time service on pool threads with a delay of one to
 * five seconds, and each parsed stream is applied on the event invoker's synchronization context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Core.Serialization;
using GaltaVan.Threading;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Profiler.RealTime.PerfCounters;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.RealTime;
using System.ServiceModel;
using System.IO;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;

namespace GaltaVan.NetMemProfiler.Sessions
{
    internal class OnlineLiveProfiledSession : ActiveSession
    {
        private static readonly GaltaVan.Diagnostics.ILogger Logger = GaltaVan.Diagnostics.LoggerManager.GetLogger(typeof(OnlineLiveProfiledSession));

        /// <summary>
        /// Shared by both snapshot-collection methods, which register it as a child operation
        /// before waiting on the remote result.
        /// </summary>
        private static readonly OpId CollectSnapshotsOpId = new OpId();

        /// <summary>
        /// One updater per process, created in UpdateRealTimeUpdaters while the write lock is held.
        /// They are all stopped and the map is cleared when the stopped session is synchronized.
        /// </summary>
        private readonly Dictionary<SessionProcessId, UpdateCollectedEntriesRealTimeUpdater> processUpdaters = new Dictionary<SessionProcessId, UpdateCollectedEntriesRealTimeUpdater>();

        /// <summary>
        /// Cleared by DisconnectRemoteSessionAsync. From then on GetServiceAsync and
        /// GetRTServiceAsync throw InvalidOperationException instead of contacting the agent.
        /// </summary>
        private GaltaVan.Profiler.Remote.Client.RemoteAgentConnector connector;
        /// <summary>
        /// Child-operation ids for the two phases of SynchronizeSessionAsync;
        /// AddSynchronizeChildOps registers them with estimated durations of 5 and 1 seconds.
        /// </summary>
        private readonly OpId syncSessionId = new OpId();
        private readonly OpId processSyncId = new OpId();
        /// <summary>
        /// Performs the incremental downloads and sees every sync payload, even stale ones. It is
        /// disposed in WaitForIdle.
        /// </summary>
        private IncrementalReportTimesUpdater reportTimesUpdater;
        /// <summary>
        /// Prevents overlapping calls to SynchronizeSessionAsync. It is set under the write lock
        /// and cleared in that method's finally block.
        /// </summary>
        private bool sessionSyncing;

        /// <summary>
        /// Mirrors the remote state, except that a remote Stopped is held here as Stopping until
        /// the end synchronization has finished.
        /// </summary>
        private ActiveSessionState state;
        private ProfilerStopReason stopReason;
        private string stopMessage;
        /// <summary>
        /// Kept so SyncIncrementalData can compare incoming peak snapshots and skip the per-process
        /// update and change event when nothing differs.
        /// </summary>
        private PeakSnapshotInfo[] peakSnapshotInfos;

        private UpdateCollectedPerformanceCountersRealTimeUpdater collectedCountersUpdater;
        private RemoteOpTracker remoteOps;
        /// <summary>
        /// Set once, by the caller that wins the right to run the end synchronization. After that,
        /// HandleStopped is not scheduled again, and each real-time loop treats its next processed
        /// download as its last.
        /// </summary>
        private bool endSyncStarted;
        /// <summary>
        /// Completed with true in the finally block of SynchronizeStoppedSessionAsync. StopAsync
        /// and any waiting callers use its task to learn when the session has reached Stopped.
        /// </summary>
        private TaskCompletionSource<bool> stopTaskSource;

        /// <summary>
        /// Creates the report-times updater before calling Connect, so the connector is already
        /// connecting before any operation asks it for a service.
        /// </summary>
        internal OnlineLiveProfiledSession(SessionId id, GaltaVan.Profiler.Remote.Client.RemoteAgentConnector connector, ProfilerComparison profilerComparison, bool isStarting, GaltaVan.Profiler.ISessionFileTracker sessionFileTracker, IPropertiesProvider callbacks)
            : base(id, profilerComparison, isStarting, false, KnownSessionCommand.LoadOnline, sessionFileTracker, callbacks)
        {
            this.connector = connector;
            this.remoteOps = connector.RemoteOps;

            this.reportTimesUpdater = new IncrementalReportTimesUpdater(this.Id, this.connector);
            this.connector.Connect();
        }

        public override string ConnectorPipeName => null;

        public override bool IsRemote => true;

        internal RemoteAgentConnector RemoteConnector => this.connector;

        /// <summary>
        /// After the base workers start, a pool thread creates and starts the real-time updaters if
        /// real-time collection is on.
        /// </summary>
        internal override void StartBackgroundWorkers()
        {
            base.StartBackgroundWorkers();

            if (this.CollectRealTime)
                ThreadPool.QueueUserWorkItem(this.UpdateTypeRealTimeCollectedData);
        }

        /// <summary>
        /// Re-runs the updater refresh so the performance counter updater starts when counters
        /// appear and is stopped and dropped when none remain.
        /// </summary>
        protected override void OnCollectedCountersChanged(EventArgs e)
        {
            base.OnCollectedCountersChanged(e);

            if (this.CollectRealTime)
                ThreadPool.QueueUserWorkItem(UpdateCollectedRealTimeCounterData);
        }

        /// <summary>
        /// The disconnect is fire-and-forget: its errors are only logged inside it, and the
        /// report-times updater is disposed without waiting for the disconnect to finish.
        /// </summary>
        internal override void WaitForIdle()
        {
            base.WaitForIdle();
            _ = this.DisconnectRemoteSessionAsync();
            this.reportTimesUpdater.Dispose();
        }

        /// <summary>
        /// Copies the connector and clears the field first, so later service requests fail at once.
        /// It sends DisconnectSession and then disconnects the connector, each in its own try
        /// block, so a failed first step does not skip the second. Nothing happens if the connector
        /// is already gone or the session id is empty.
        /// </summary>
        private async Task DisconnectRemoteSessionAsync()
        {
            var connector = this.connector;
            SessionId sessionId = this.SessionFile.SessionId;
            this.connector = null;

            if (connector != null && sessionId != SessionId.Empty)
            {
                try
                {
                    var service = await connector.GetSessionServiceAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);

                    // Always send disconnect first so session no longer is considered as active
                    if (service != null)
                    {
                        await Task.Factory.FromAsync(service.BeginDisconnectSession(sessionId, null, null), service.EndDisconnectSession).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to disconnect remote session.", ex);
                }

                try
                {
                    connector.Disconnect();
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to disconnect remote agent connector.", ex);
                }
            }
        }

        /// <summary>
        /// Only the asynchronous path (PrepareSaveAsync) is supported; this one throws.
        /// </summary>
        internal override void PrepareSave(SnapShotSaveSelection[] selections, bool saveAll)
        {
            throw new NotImplementedException("Cannot save a remote session synchronously.");
        }

        /// <summary>
        /// Each transition to Running with real-time collection refreshes the updaters, which
        /// creates updaters for processes that have appeared since the last refresh.
        /// </summary>
        internal override void OnSessionStateChanged(SessionStateEventArgs e)
        {
            base.OnSessionStateChanged(e);

            if (e.State == ActiveSessionState.Running && this.CollectRealTime)
                this.UpdateRealTimeUpdaters();
        }

        /// <summary>
        /// The service is fetched first, so a disconnected session fails before the real-time
        /// check. A counter returned by the agent is added locally; a null result is ignored.
        /// </summary>
        public override async Task AddPerfCounterAsync(string perfCounterPath, OpInfoToken opInfo)
        {
            using (GaltaVan.Diagnostics.Logger.LogScope(Logger, "AddPerfCounterAsync"))
            {
                var service = await this.GetServiceAsync(opInfo);

                var perfCounters = this.PerfCountersRealTimeData;
                if (perfCounters == null)
                    throw new ProfilerException("Cannot add performance counter unless performance counter real-time collection is enabled.");

                try
                {
                    var counterData = await Task.Factory.FromAsync<CollectedPerformanceCounterData>(
                        service.BeginAddPerfCounter(this.Id, perfCounterPath, null, null), service.EndAddPerfCounter);

                    if (counterData != null)
                        perfCounters.AddCollectedCounter(counterData);
                }
                catch (Exception ex)
                {
                    // HandleRemotingException either throws a translated exception or returns
                    // false, in which case the original exception is rethrown.
                    if (!HandleRemotingException(ex))
                        throw;
                }
            }
        }

        public override Task RemovePerfCounterAsync(string perfCounterPath, OpInfoToken opInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes the write lock for the whole refresh. An existing updater is reused; otherwise one
        /// is created only if the process exists and has real-time data. StartUpdate does nothing
        /// on a running, failed or completed updater, so repeated refreshes are harmless. The
        /// counter updater is left alone when PerfCountersRealTimeData is null; otherwise it is
        /// started if counters are collected and stopped and discarded if none are.
        /// </summary>
        private void UpdateRealTimeUpdaters()
        {
            using (this.WriteLock())
            {
                foreach (var header in this.SessionFile.ProcessHeaders)
                {
                    var processId = header.ProcessId;
                    UpdateCollectedEntriesRealTimeUpdater updater;
                    if (!this.processUpdaters.TryGetValue(processId, out updater))
                    {
                        var process = GetProcess(processId);
                        if (process != null && process.RealTimeData != null)
                        {
                            updater = new UpdateCollectedEntriesRealTimeUpdater(this, processId);
                            this.processUpdaters[processId] = updater;
                        }
                    }

                    if (updater != null)
                        updater.StartUpdate();
                }

                if (this.PerfCountersRealTimeData != null)
                {
                    if (this.PerfCountersRealTimeData.CollectedCounters.Count > 0)
                    {
                        if (collectedCountersUpdater == null)
                            collectedCountersUpdater = new UpdateCollectedPerformanceCountersRealTimeUpdater(this);

                        collectedCountersUpdater.StartUpdate();
                    }
                    else
                    {
                        if (collectedCountersUpdater != null)
                            collectedCountersUpdater.StopUpdate();

                        collectedCountersUpdater = null;
                    }
                }
            }
        }

        /// <summary>
        /// Becomes true only after the final real-time synchronization in
        /// SynchronizeStoppedSessionAsync succeeds.
        /// </summary>
        internal bool HasEndSync { get; private set; }

        /// <summary>
        /// Scheduled by SyncIncrementalData when the agent first reports Stopped. It quits unless
        /// the state is Stopping and no end sync has begun. It then takes the modify lock through
        /// the op, releasing it in finally, before running the stop synchronization. Exceptions end
        /// the op without being rethrown.
        /// </summary>
        private async Task HandleStopped(AsyncOp op)
        {
            try
            {
                using (this.WriteLock())
                {
                    if (this.state != ActiveSessionState.Stopping || this.endSyncStarted)
                        return;
                }

                this.AcquireModifyLock(op);
                try
                {
                    await this.SynchronizeStoppedSessionAsync(op.OpInfo.Token);
                }
                finally
                {
                    this.ModifyLock.Release();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Exactly one caller runs the end synchronization: the first to find the state Stopping
        /// with endSyncStarted still false. Every other caller waits on stopTaskSource, and a call
        /// made after the state is Stopped returns at once.
        /// </summary>
        private async Task SynchronizeStoppedSessionAsync(OpInfoToken opInfo)
        {
            bool waitForStop = false;
            using (this.WriteLock())
            {
                if (this.state == ActiveSessionState.Stopped)
                    return;

                // A second caller, or any caller that arrives before the remote stop is seen,
                // waits on stopTaskSource. A pending source set earlier by StopAsync is reused, so
                // the task that StopAsync captured is the one completed by the stopping caller.
                if (this.state != ActiveSessionState.Stopping || this.endSyncStarted)
                {
                    if (this.stopTaskSource == null || this.stopTaskSource.Task.IsCompleted)
                        this.stopTaskSource = new TaskCompletionSource<bool>();
                    waitForStop = true;
                }
                else
                {
                    this.endSyncStarted = true;
                }
            }

            // The wait is made outside the write lock, so the caller doing the work can take that
            // lock and finish.
            if (waitForStop)
            {
                await this.stopTaskSource.Task;
                return;
            }

            try
            {
                // The polling loops are stopped and dropped before the final download, so they do
                // not request data while the end sync runs.
                foreach (var process in this.processUpdaters.Values)
                    process.StopUpdate();

                this.processUpdaters.Clear();

                string fileName = this.GetSessionEndFileName();
                // An end sync runs when the session is to be saved or when real-time data was
                // collected. Example: with no save action and real-time collection off, nothing
                // here runs and control goes straight to the finally block.
                if (this.Settings.SessionEndAction == SessionEndAction.SaveSession || this.SessionFile.CollectRealTime)
                {
                    if (this.SessionFile.CollectRealTime)
                    {
                        try
                        {
                            await this.SynchronizeSessionAsync(new EntryInclusionFlags { IncludeRealTime = true }, opInfo);
                            this.HasEndSync = true;
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionManager.IsFatalException(ex))
                                throw;

                            Logger.Error("Failed to synchronize session in HandleStopped.", ex);
                            // A failed real-time sync also skips the save. The finally block still
                            // marks the session Stopped and completes the waiters.
                            return;
                        }
                    }

                    if (this.Settings.SessionEndAction == SessionEndAction.SaveSession)
                    {
                        try
                        {
                            SnapShotSaveSelection[] selections = null;
                            // Null selections together with saveAll ask for the whole session.
                            await this.SaveAsync(fileName, selections, true, opInfo);
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionManager.IsFatalException(ex))
                                throw;

                            Logger.Error(string.Format("Failed to save session file '{0}'", fileName), ex);
                        }
                    }
                }
            }
            finally
            {
                // The source is captured before the event is raised, so the one that was pending
                // is the one completed, even if a handler replaces the field.
                this.state = ActiveSessionState.Stopped;
                var stopSource = this.stopTaskSource;
                this.OnSessionStateChanged(new SessionStateEventArgs(ActiveSessionState.Stopped));
                if (stopSource != null)
                    stopSource.SetResult(true);
            }
        }

        /// <summary>
        /// Null selections mean every snapshot header; an empty array yields an empty list. The
        /// numbers gathered limit the download to those snapshots.
        /// </summary>
        internal override async Task PrepareSaveAsync(SnapShotSaveSelection[] selections, bool saveAll, OpInfoToken opInfo)
        {
            var snapshotNumbers = new List<int>();
            if (selections != null)
            {
                foreach (var selection in selections)
                    snapshotNumbers.Add(selection.SnapshotHeader.SnapShotNumber);
            }
            else
            {
                foreach (var header in this.SessionFile.GetSnapshotHeaders())
                    snapshotNumbers.Add(header.SnapShotNumber);
            }

            await this.SynchronizeSessionAsync(new EntryInclusionFlags { IncludeSnapshots = snapshotNumbers }, opInfo);
        }

        /// <summary>
        /// A call made while another sync is running throws InvalidOperationException. The order
        /// matters: download under the update lock, check for cancellation, apply the incremental
        /// data, process the per-process data, then ApplyChanges. If any step throws, ApplyChanges
        /// is skipped.
        /// </summary>
        internal override async Task SynchronizeSessionAsync(EntryInclusionFlags flags, OpInfoToken opInfo)
        {
            using (var lck = this.WriteLock())
            {
                if (this.sessionSyncing)
                    throw new InvalidOperationException("Session is already being synchronized");

                this.sessionSyncing = true;
            }

            try
            {
                // Uses the id that AddSynchronizeChildOps registered with a 5-second estimate, so
                // progress is measured against that weight.
                var scope = opInfo.StartChildOp(this.syncSessionId, "Downloading session data", ProgressType.Unknown, false);

                IncrementalSyncResult result;
                using (this.GetUpdateLock())
                {
                    result = await this.reportTimesUpdater
                        .UpdateAsync(flags, scope);
                }

                opInfo.CheckCancelled();
                var data = result.SyncData;

                this.SyncIncrementalData(data);

                var childOp = opInfo.StartChildOp(this.processSyncId, "Processing downloaded session data", ProgressType.Unknown, false);

                this.SyncDataForProcesses(result.SessionData, result.SnapshotParts, childOp);

                this.reportTimesUpdater.ApplyChanges(result);
            }
            finally
            {
                this.sessionSyncing = false;
            }
        }

        /// <summary>
        /// Must be called with the same ids that SynchronizeSessionAsync starts as child
        /// operations. The durations weight the two phases 5 to 1.
        /// </summary>
        internal override void AddSynchronizeChildOps(OpInfoToken opInfo)
        {
            opInfo.AddChildOp(this.syncSessionId, TimeSpan.FromSeconds(5));
            opInfo.AddChildOp(this.processSyncId, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Runs under the modify lock. It passes IntSyncVersion with the start request and waits
        /// for the remote operation's sync data, then applies it and refreshes the available
        /// real-time series. Remoting errors are translated by HandleRemotingException.
        /// </summary>
        public override async Task StartAsync(TimeSpan connectTimeout, OpInfoToken opInfo)
        {
            using (this.GetModifyLock())
            using (GaltaVan.Diagnostics.Logger.LogScope(Logger, "StartAsync"))
            {
                var service = await this.GetServiceAsync(opInfo);

                try
                {
                    SessionSyncData data;
                    using (this.GetUpdateLock())
                    {
                        var remoteOp = await Task.Factory.FromAsync<RemoteAsyncOp<SessionSyncData>>(
                            service.BeginStart(this.Id, connectTimeout, this.IntSyncVersion, null, null), service.EndStart).ConfigureAwait(false);

                        data = await this.remoteOps.WaitForResultAsync(remoteOp, opInfo).ConfigureAwait(false);
                    }

                    this.SyncIncrementalData(data);
                    this.UpdateAvailableRealTimeSeries();
                }
                catch (Exception ex)
                {
                    if (!HandleRemotingException(ex))
                        throw;
                }
            }
        }

        /// <summary>
        /// Background processing is suspended for the whole call and resumed in finally. The opened
        /// data file is attached to the session and left open on success; on failure it is disposed
        /// and the exception rethrown.
        /// </summary>
        private void SyncDataForProcesses(RemoteSessionData data, IDictionary<int, SnapshotSyncParts> snapshotParts, OpInfoToken opInfo)
        {
            SessionDataFile dataFile = null;
            BackgroundProcessing.Suspend();
            try
            {
                dataFile = SessionDataFile.Open(data);
                this.AttachSessionData(dataFile, this.endSyncStarted, true);

                foreach (var snapshotHeader in this.SessionFile.GetAllSnapshotHeaders())
                {
                    SnapshotSyncParts parts;
                    // A snapshot missing from the dictionary leaves parts at its default value, so
                    // the nonzero check skips it.
                    snapshotParts.TryGetValue(snapshotHeader.SnapShotNumber, out parts);
                    if (parts != 0)
                    {
                        foreach (var processSnapshot in snapshotHeader.Processes)
                        {
                            // Each process snapshot gets its own Begin/EndUpdate pair, and
                            // EndUpdate runs even if processing throws.
                            this.Processing.BeginUpdate();
                            try
                            {
                                this.Processing.ProcessSnapshot(processSnapshot, data, parts, opInfo);
                            }
                            finally
                            {
                                this.Processing.EndUpdate(null, null, opInfo);
                            }
                        }
                    }
                }

                this.UpdateSnapshotInfos();
                this.OnSessionDataSynchronized();
            }
            catch
            {
                if (dataFile != null)
                {
                    dataFile.Dispose();
                    dataFile = null;
                }

                throw;
            }
            finally
            {
                BackgroundProcessing.Resume();
            }
        }

        /// <summary>
        /// Every payload is given to the report-times updater before the version check. The
        /// remaining fields are applied under the write lock only when the payload is newer.
        /// Example: with IntSyncVersion 7, a payload with count 7 is dropped, and one with count 8
        /// is applied and sets the version to 8. The event invoker is suspended for the whole call.
        /// </summary>
        internal void SyncIncrementalData(SessionSyncData data)
        {
            EventInvoker.Suspend();
            try
            {
                this.reportTimesUpdater.ProcessSyncData(data);

                using (var lck = this.WriteLock())
                {
                    // Tests if the data is old. With asynchronous operations old data
                    // may be comming from remote session after new data.
                    if (data.SyncChangeCount > this.IntSyncVersion)
                    {
                        if (data.Header != null)
                            this.UpdateSessionHeader(data.Header);

                        if (data.Settings != null)
                        {
                            // The remote settings are wrapped in a new SessionSettings and
                            // assigned to the existing Settings object.
                            var settings = new SessionSettings(data.Settings);
                            Settings.Assign(settings, null);
                        }

                        if (data.StartInfos != null)
                        {
                            this.AssignRemoteProcessStartInfos(Array.ConvertAll(data.StartInfos, v => new GaltaVan.Profiler.ProfileProcessStartInfo(v)));
                        }

                        bool stateChanged = false;
                        var stateInfo = data.StateInfo;
                        if (stateInfo != null)
                        {
                            // A remote Stopped seen before end sync begins schedules HandleStopped
                            // and is stored as Stopping. Example: Running, remote reports Stopped,
                            // end sync not begun → state becomes Stopping and a state event is
                            // raised. Once end sync has begun, Stopped is stored as is.
                            var newState = (ActiveSessionState)stateInfo.State;
                            if (newState == ActiveSessionState.Stopped && !this.endSyncStarted)
                            {
                                this.StartAsyncOp(this.HandleStopped);
                                // Handle stopped will check for syncing...
                                // And handle when state actually is set.
                                newState = ActiveSessionState.Stopping;
                            }

                            // The flag limits the event to real transitions; the event is raised
                            // only after the version has been updated.
                            stateChanged = this.state != newState;
                            this.state = newState;
                            this.stopMessage = stateInfo.StopMessage;
                            this.stopReason = (ProfilerStopReason)stateInfo.StopReason;
                        }

                        // A zero change count means the payload carries no peak snapshot update.
                        // Each process gets the first info with its id, or null when the list is
                        // null or has no match.
                        if (data.PeakSnapshotChangeCount != 0)
                        {
                            if (!ArrayHelper.CompareArrays(this.peakSnapshotInfos, data.PeakSnapshots))
                            {
                                this.peakSnapshotInfos = data.PeakSnapshots != null ? data.PeakSnapshots.ToArray() : null;

                                var processes = GetProfiledProcesses();
                                for (int i = 0; i < processes.Length; i++)
                                {
                                    var process = processes[i];
                                    process.PeakSnapshot = this.peakSnapshotInfos != null ? this.peakSnapshotInfos.FirstOrDefault(item => item.ProcessId == process.Id) : null;
                                }

                                this.OnPeakSnapshotChanged(EventArgs.Empty);
                            }
                        }

                        // When the change count is nonzero, the local collected-counter list is
                        // synced with the remote list.
                        if (data.PerfCountersChangeCount != 0)
                        {
                            this.PerfCountersRealTimeData.SyncCollected(data.CollectedPerfCounters);
                        }

                        // Updated before the state event is raised, so handlers read the version
                        // that matches the state they are told about.
                        this.IntSyncVersion = data.SyncChangeCount;

                        if (stateChanged)
                            this.OnSessionStateChanged(new SessionStateEventArgs(this.state));
                    }
                }
            }
            finally
            {
                EventInvoker.Resume();
            }
        }


        /// <summary>
        /// Copies the header into the session file, then reconciles processes by number: unknown
        /// numbers are added as new ProfiledProcess instances, and known ones take the new header
        /// entry. Local processes missing from the header are left as they are. Statistics are
        /// recomputed only when the snapshot header collection reports a change.
        /// </summary>
        private void UpdateSessionHeader(GaltaVan.NetMemProfiler.Core.Serialization.SessionFileHeader header)
        {             
            var fileHeader = this.SessionFile;
            fileHeader.Assign(header);

            var processes = this.GetProfiledProcesses();

            foreach (var headerEntry in header.ProcessHeaders)
            {
                var processId = new SessionProcessId(headerEntry.ProcessNo);
                // SingleOrDefault throws if two local processes share an id.
                var process = processes.SingleOrDefault(item => item.Id == processId);
                if (process == null)
                {
                    var newProcess = new ProfiledProcess(this, new GaltaVan.Profiler.ProcessHeader(headerEntry, false));

                    AddProcess(newProcess);
                }
                else
                {
                    process.Header.Assign(headerEntry);
                }
            }

            if (fileHeader.UpdateFromCollection(header.SnapshotHeaders))
                UpdateStatistics();
        }


        public override void QuickStop()
        {
            using (GaltaVan.Diagnostics.Logger.LogScope(Logger, "QuickStop"))
            {
                throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Runs under the modify lock and creates a fresh stopTaskSource. It asks the agent to
        /// stop, takes the returned task only if the state is not already Stopped, and applies the
        /// sync data, which may move the state to Stopping and schedule HandleStopped. If the state
        /// is Stopping, this call tries the end sync itself, and whichever caller comes second
        /// waits. It returns only after the captured task completes.
        /// </summary>
        public override async Task StopAsync(OpInfoToken opInfo)
        {
            using (this.ModifyLock.Acquire())
            using (GaltaVan.Diagnostics.Logger.LogScope(Logger, "StopAsync"))
            {
                stopTaskSource = new TaskCompletionSource<bool>();
                Task stopTask = null;

                try
                {
                    SessionSyncData data;
                    using (var updateLock = GetUpdateLock())
                    {
                        var service = await this.GetServiceAsync(opInfo);

                        // The four-argument FromAsync overload passes Id and IntSyncVersion to
                        // BeginStop, and null as the async state.
                        var remoteOp = await Task.Factory.FromAsync(service.BeginStop, service.EndStop, this.Id, this.IntSyncVersion, null);
                        data = await this.remoteOps.WaitForResultAsync(remoteOp, opInfo);
                    }

                    using (var lck = this.WriteLock())
                    {
                        if (this.state != ActiveSessionState.Stopped)
                            stopTask = this.stopTaskSource.Task;
                    }

                    this.SyncIncrementalData(data);

                    bool isStopping;
                    using (var lck = this.WriteLock())
                    {
                        isStopping = this.state == ActiveSessionState.Stopping;
                    }

                    if (isStopping)
                    {
                        await this.SynchronizeStoppedSessionAsync(opInfo);
                    }
                }
                catch (Exception ex)
                {
                    // A translatable remoting error is thrown in place of the original; otherwise
                    // the original is rethrown.
                    HandleRemotingException(ex);
                    throw;
                }

                if (stopTask != null)
                {
                    await stopTask;
                }
            }
        }

        /// <summary>
        /// Processes are sent as ids only when some are given; otherwise null is sent. The result
        /// is the number of the newest snapshot header whose collection kind equals the one
        /// requested, or 0 if none matches. Example: headers 1, 2, 3 with kinds A, B, A and a
        /// request for A return 3. A nonzero number triggers a peak comparison when AutoCompare is
        /// on.
        /// </summary>
        public override async Task<int> CollectSnapshotAsync(string name, ICollection<ProfiledProcess> snapshotProcesses, SnapshotCollection snapshotGC, OpInfoToken opInfo)
        {
            Logger.Info("Begin CollectSnapshotAsync");
            opInfo.Start("Collecting snapshot", true);

            using (this.GetModifyLock())
            {
                IProfilerSessionServiceClient service;
                using (var updateLock = GetUpdateLock())
                {
                    service = await this.GetServiceAsync(opInfo);
                }

                opInfo.AddChildOp(CollectSnapshotsOpId);

                try
                {
                    SessionProcessId[] processIds = null;
                    if (snapshotProcesses != null && snapshotProcesses.Count > 0)
                        processIds = snapshotProcesses.Select(p => p.Id).ToArray();

                    SessionSyncData data;
                    using (var updateLock = GetUpdateLock())
                    {
                        var remoteOp = await Task.Factory.FromAsync<RemoteAsyncOp<SessionSyncData>>(
                            service.BeginCollectSnapshot(this.Id, name, processIds, SerialConverters.Convert(snapshotGC), this.IntSyncVersion, null, null),
                            service.EndCollectSnapshot).ConfigureAwait(false);

                        data = await this.remoteOps.WaitForResultAsync(remoteOp, opInfo).ConfigureAwait(false);
                    }

                    int snapshotNumber = 0;
                    using (var scope = this.WriteLock())
                    {
                        // The sync data is applied and the headers are scanned under one write
                        // lock, so the header list matches the applied data.
                        this.SyncIncrementalData(data);

                        var headers = this.SessionFile.GetSnapshotHeaders(false);
                        if(headers.Length > 0)
                        {
                            // Scanning from the end finds the newest match. The match is on
                            // collection kind alone, so the newest header of that kind is chosen.
                            for (int i = headers.Length-1; i >=0; i--)
                            {
                                if(headers[i].SnapshotGC == snapshotGC)
                                {
                                    snapshotNumber = headers[i].SnapShotNumber;
                                    break;
                                }
                            }
                        }
                    }

                    if (snapshotNumber != 0 && this.AutoCompare)
                    {
                        using (GetUpdateLock())
                        {
                            await CompareSnapshotToPeakAsync(snapshotNumber, opInfo);
                        }
                    }

                    return snapshotNumber;
                }
                catch (Exception ex)
                {
                    HandleRemotingException(ex);
                    throw;
                }

            }
        }

        /// <summary>
        /// An AggregateException is handled through its inner exceptions, and the first one that
        /// can be translated is thrown. A ProfilerFault becomes a ProfilerException built from its
        /// detail, and a remoting error becomes a generic communication error. Otherwise the method
        /// returns false, and it has no path that returns true.
        /// </summary>
        internal static bool HandleRemotingException(Exception ex)
        {
            if (ex is AggregateException)
            {
                foreach (var inner in ((AggregateException)ex).InnerExceptions)
                    HandleRemotingException(inner);
            }
            else if (ex is FaultException<ProfilerFault>)
            {
                throw ProfilerException.FromFault(((FaultException<ProfilerFault>)ex).Detail);
            }
            else if (ExceptionManager.IsRemotingException(ex))
            {
                throw new GaltaVan.Profiler.ProfilerException("Communication error with the remote machine.\nPlease check the connection.");
            }

            return false;
        }

        /// <summary>
        /// Throws InvalidOperationException once the connector has been cleared, and
        /// ProfilerException when the connector gives no session service. The request honours the
        /// operation's cancellation token.
        /// </summary>
        internal async Task<IProfilerSessionServiceClient> GetServiceAsync(OpInfoToken opInfo)
        {
            if (this.connector == null)
                throw new InvalidOperationException("No remote session exists, it is probably stopped.");

            IProfilerSessionServiceClient service = await this.connector.GetSessionServiceAsync(opInfo.CancellationToken).ConfigureAwait(false);
            if (service == null)
                throw new GaltaVan.Profiler.ProfilerException("Remote agent is not available.");

            return service;
        }

        /// <summary>
        /// Works like GetServiceAsync but for the real-time service, which the updater loops use on
        /// each poll.
        /// </summary>
        internal async Task<IProfilerRealTimeServiceClient> GetRTServiceAsync(OpInfoToken opInfo)
        {
            if (this.connector == null)
                throw new InvalidOperationException("No remote session exists, it is probably stopped.");

            IProfilerRealTimeServiceClient service = await this.connector.GetRealTimeServiceAsync(opInfo.CancellationToken).ConfigureAwait(false);
            if (service == null)
                throw new GaltaVan.Profiler.ProfilerException("Remote agent is not available.");

            return service;
        }

        public override void ResumeMemoryLeaksReports(ProfiledProcess process)
        {
            throw new NotImplementedException();
        }

        public override string StopMessage => this.stopMessage;

        public override ProfilerStopReason StopReason => this.stopReason;

        /// <summary>
        /// This async void method reports nothing to the caller: errors are only logged. It builds
        /// its own OpInfo, so no caller token can cancel it. The agent returns sync data directly,
        /// without a remote operation to wait on, and the data is applied under the write lock.
        /// </summary>
        public override async void ResetPeakSnapshot()
        {
            using (GaltaVan.Diagnostics.Logger.LogScope(Logger, "ResetPeakSnapshotAsync"))
            {
                try
                {
                    var opInfo = new OpInfo();
                    var service = await this.GetServiceAsync(opInfo.Token);

                    SessionSyncData data = await Task.Factory.FromAsync(service.BeginResetPeakSnapshot, service.EndResetPeakSnapshot, this.Id, this.IntSyncVersion, null);

                    using (this.WriteLock())
                    {
                        this.SyncIncrementalData(data);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error when calling remote ResetPeakSnapshot", ex);
                }
            }
        }

        /// <summary>
        /// Works like CollectSnapshotAsync but looks for the newest header of the peak kind, and
        /// does not return the snapshot number.
        /// </summary>
        public override async Task CollectPendingPeakSnapshotAsync(OpInfoToken opInfo)
        {
            Logger.Info("Begin CollectPendingPeakSnapshotAsync");
            opInfo.Start("Collecting peak snapshot", true);


            using (this.GetModifyLock())
            {
                IProfilerSessionServiceClient service;
                using (var updateLock = GetUpdateLock())
                {
                    service = await this.GetServiceAsync(opInfo);
                }

                opInfo.AddChildOp(CollectSnapshotsOpId);
                try
                {
                    SessionSyncData data;
                    using (var updateLock = GetUpdateLock())
                    {
                        var remoteOp = await Task.Factory.FromAsync<RemoteAsyncOp<SessionSyncData>>(
                            service.BeginCollectPendingPeakSnapshot(this.Id, this.IntSyncVersion, null, null),
                            service.EndCollectPendingPeakSnapshot).ConfigureAwait(false);

                        data = await this.remoteOps.WaitForResultAsync(remoteOp, opInfo).ConfigureAwait(false);
                    }

                    int snapshotNumber = 0;
                    using (var scope = this.WriteLock())
                    {
                        this.SyncIncrementalData(data);

                        var headers = this.SessionFile.GetSnapshotHeaders(false);
                        if (headers.Length > 0)
                        {
                            for (int i = headers.Length - 1; i >= 0; i--)
                            {
                                if (headers[i].SnapshotGC == SnapshotCollection.Peak)
                                {
                                    snapshotNumber = headers[i].SnapShotNumber;
                                    break;
                                }
                            }
                        }
                    }

                    if (snapshotNumber != 0 && this.AutoCompare)
                    {
                        using (GetUpdateLock())
                        {
                            await CompareSnapshotToPeakAsync(snapshotNumber, opInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleRemotingException(ex);
                    throw;
                }
            }
        }

        public override ActiveSessionState State => this.state;


        public override GaltaVan.Diagnostics.ProcessInfo GetProcessInfo(GaltaVan.Profiler.SessionProcessId processId)
        {
            return null;
        }

        public override bool HasDebugSnapshot(int procId)
        {
            return false;
        }
        public override void InvalidateDebugSnapshot(int procId)
        {
        }

        /// <summary>
        /// Reads as null, and only null may be assigned; any other value throws.
        /// </summary>
        public override DataAccessLibrarySettings DataAccessLibrarySettings {
            get { return null; }
            set {
                if (value != null)
                    throw new InvalidOperationException("Cannot assign DataAccessLibrarySettings to a remote session"); }
        }

        /// <summary>
        /// With callbacks present, the calling thread blocks without a timeout until the callbacks
        /// signal the event. Without callbacks it returns at once.
        /// </summary>
        internal override void BackgroundWorkBegin(AsyncOp op)
        {
            if (this.SessionCallbacks != null)
            {
                using (var ev = new ManualResetEvent(false))
                {
                    SessionCallbacks.BackgroundWorkBegin(op, ev);
                    ev.WaitOne();
                }
            }
        }

        internal override ResolveTypeNameData[] SyncResolveTypeNames()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fetches the changes for the given version and change count and applies them. An outdated
        /// result is dropped by the version check in SyncIncrementalData.
        /// </summary>
        internal async void SynchronizeChanges(int syncVersion, int changeCount)
        {
            var data = await this.reportTimesUpdater.GetSyncDataAsync(syncVersion, changeCount);
            this.SyncIncrementalData(data);
        }

        /// <summary>
        /// Passes the completed remote operation's id to the report-times updater.
        /// </summary>
        internal void OnRemoteOpCompleted(Guid opId)
        {
            this.reportTimesUpdater.OnRemoteOpCompleted(opId);
        }

        /// <summary>
        /// Fits the ThreadPool callback signature; the state argument is ignored.
        /// </summary>
        private void UpdateTypeRealTimeCollectedData(object state)
        {
            this.UpdateRealTimeUpdaters();
        }

        /// <summary>
        /// Fits the ThreadPool callback signature; the state argument is ignored.
        /// </summary>
        private void UpdateCollectedRealTimeCounterData(object state)
        {
            this.UpdateRealTimeUpdaters();
        }

        /// <summary>
        /// A polling loop that downloads a stream, copies it into memory, hands it to ProcessAsync,
        /// and waits between rounds. Subclasses supply the download and the processing. Failure and
        /// completion are final: StartUpdate will not run a loop again after either.
        /// </summary>
        private abstract class RealTimeUpdaterBase
        {
            private static readonly TimeSpan MaxUpdateInterval = TimeSpan.FromSeconds(5);
            private static readonly TimeSpan MinUpdateInterval = TimeSpan.FromSeconds(1);

            private readonly OnlineLiveProfiledSession session;
            /// <summary>
            /// Volatile because the loop reads these flags on a pool thread while StartUpdate,
            /// StopUpdate and the loop itself write them.
            /// </summary>
            private volatile bool isRunning;
            private volatile bool isCompleted;
            private bool hasFailed;
            /// <summary>
            /// The running loop's operation. StopUpdate cancels it to break out of a pending copy
            /// or delay.
            /// </summary>
            private OpInfo currentOp;

            internal RealTimeUpdaterBase(OnlineLiveProfiledSession session)
            {
                if (session == null)
                    throw new ArgumentNullException(nameof(session));

                this.session = session;
            }

            internal OnlineLiveProfiledSession Session => this.session;

            protected abstract Task<Stream> DownloadAsync(IProfilerRealTimeServiceClient service);

            protected abstract Task ProcessAsync(Stream stream);

            /// <summary>
            /// The flag is set before the loop is queued, so its first check passes. OnStarted runs
            /// afterwards, on the calling thread.
            /// </summary>
            internal void StartUpdate()
            {
                if (!this.isRunning && !this.hasFailed && !this.isCompleted)
                {
                    this.isRunning = true;
                    Task.Run(() => this.UpdateLoop());
                    this.OnStarted();
                }
            }

            protected virtual void OnStarted()
            {
            }

            /// <summary>
            /// Subclass cleanup runs first. Clearing isRunning stops the loop at its next check,
            /// and cancelling the operation ends a pending copy or delay with
            /// OperationCanceledException, which the loop absorbs silently.
            /// </summary>
            internal void StopUpdate()
            {
                this.OnStopping();
                this.isRunning = false;

                var op = this.currentOp;
                if (op != null)
                {
                    op.Cancel();
                    this.currentOp = null;
                }
            }

            protected virtual void OnStopping()
            {
            }

            /// <summary>
            /// Stops the loop at its next check, and StartUpdate will not start it again.
            /// </summary>
            protected void MarkFailed()
            {
                this.hasFailed = true;
            }

            /// <summary>
            /// The end-sync flag is read before each download. If it was set, the first non-empty
            /// stream processed afterwards is the last, and the updater is marked completed. A
            /// failed download is logged and treated as taking one second.
            /// </summary>
            private async void UpdateLoop()
            {
                var opInfo = new OpInfo();
                this.currentOp = opInfo;

                try
                {
                    while (this.isRunning && !this.hasFailed && !this.isCompleted)
                    {
                        bool isFinalUpdate = this.session.endSyncStarted;
                        MemoryStream data = null;
                        TimeSpan elapsed;

                        try
                        {
                            var service = await this.session.GetRTServiceAsync(opInfo.Token);
                            DateTime startTime = DateTime.UtcNow;
                            using (var stream = await this.DownloadAsync(service))
                            {
                                data = new MemoryStream();
                                await StreamHelper.CopyToAsync(stream, data, opInfo.Token);
                                elapsed = DateTime.UtcNow - startTime;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Failed to download real-time stream.", ex);
                            data = null;
                            elapsed = TimeSpan.FromSeconds(1);
                        }

                        // A stream that is processed is handed to ProcessAsync and not disposed
                        // here. An empty stream, or one that arrives after stopping, is disposed
                        // here.
                        if (data != null && data.Length > 0 && this.isRunning)
                        {
                            data.Seek(0, SeekOrigin.Begin);
                            await this.ProcessAsync(data);

                            if (isFinalUpdate)
                            {
                                this.isCompleted = true;
                                break;
                            }
                        }
                        else if (data != null)
                        {
                            data.Dispose();
                        }

                        // Example delays: a 300 ms download waits 1 s, a 2.5 s download waits 2.5
                        // s, and an 8 s download waits 5 s.
                        TimeSpan delay = this.GetUpdateDelay(elapsed);
                        if (this.isRunning)
                            await Task.Delay(delay, opInfo.CancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Logger.Error("Error in UpdateRealTimeData.", ex);
                }
            }

            /// <summary>
            /// Clamps the elapsed time to between MinUpdateInterval and MaxUpdateInterval by
            /// comparing ticks.
            /// </summary>
            private TimeSpan GetUpdateDelay(TimeSpan elapsed)
            {
                return new TimeSpan(Math.Max(MinUpdateInterval.Ticks, Math.Min(MaxUpdateInterval.Ticks, elapsed.Ticks)));
            }
        }

        /// <summary>
        /// Serves one process. It tells the agent which types and resources to collect whenever the
        /// local selection changes, and polls for incremental data past the counts already held.
        /// </summary>
        private class UpdateCollectedEntriesRealTimeUpdater : RealTimeUpdaterBase
        {
            private readonly SessionProcessId processId;
            private readonly ProfiledProcess process;
            private readonly ProcessRealTimeData data;
            /// <summary>
            /// Together these coalesce selection pushes: while a push is in progress, later changes
            /// only set queuedUpdate.
            /// </summary>
            private bool updating;
            private bool queuedUpdate;
            private CancellationTokenSource cancelTokenSource;

            /// <summary>
            /// Throws if the process is unknown or has no real-time data; UpdateRealTimeUpdaters
            /// checks both conditions before creating one.
            /// </summary>
            internal UpdateCollectedEntriesRealTimeUpdater(OnlineLiveProfiledSession profiledSession, SessionProcessId processId)
                : base(profiledSession)
            {
                this.processId = processId;

                this.process = profiledSession.GetProcess(processId);

                if (this.process == null)
                    throw new ArgumentException("Invalid process id.", nameof(processId));

                this.data = this.process.RealTimeData;
                if (this.data == null)
                    throw new InvalidOperationException("RealTimeUpdater should only be created when real-time data is collected.");

            }

            private void OnCollectedEntriesChanged(object sender, EventArgs e)
            {
                this.SetCollectedEntries();
            }

            /// <summary>
            /// While a push is running, further calls only queue another. When it finishes, one
            /// more push sends the latest selection. Example: three changes during one request
            /// cause a single follow-up push. The ids are copied under the read lock; cancellation
            /// is ignored and other errors are logged.
            /// </summary>
            private async void SetCollectedEntries()
            {
                if (this.updating)
                {
                    this.queuedUpdate = true;
                    return;
                }
                else
                {
                    this.updating = true;
                    this.cancelTokenSource = new CancellationTokenSource();
                }

                try
                {
                    try
                    {
                        uint[] typeIds;
                        uint[] resourceIds;
                        using (this.data.EnterRead())
                        {
                            typeIds = this.data.GetCollectedTypes().Select(t => t.Id.Value).ToArray();
                            resourceIds = this.data.GetCollectedResources().Select(r => (uint)r.ResourceId).ToArray();
                        }

                        // Reads the connector field directly rather than through GetServiceAsync.
                        var service = await this.Session.connector.GetSessionServiceAsync(this.cancelTokenSource.Token);

                        await Task.Factory.FromAsync(
                            service.BeginSetCollectedRealTimeEntries(this.Session.Id, this.process.Id, typeIds, resourceIds, null, null),
                            service.EndSetCollectedRealTimeEntries);
                    }
                    catch (System.OperationCanceledException)
                    { 
                        // Cancelling an update request is perfectly legal, just proceed
                    }
                    catch (Exception)
                    {
                        Logger.Error("Error int UpdateCollectedEntries. ");
                    }
                }
                finally
                {
                    this.updating = false;
                }

                if (this.queuedUpdate)
                {
                    this.queuedUpdate = false;
                    this.cancelTokenSource = null;
                    this.SetCollectedEntries();
                }
            }

            /// <summary>
            /// Subscribes first and then pushes the current selection at once, so the agent starts
            /// with the local selection.
            /// </summary>
            protected override void OnStarted()
            {
                base.OnStarted();
                this.data.CollectedEntriesChanged += this.OnCollectedEntriesChanged;
                this.SetCollectedEntries();
            }

            /// <summary>
            /// Unsubscribes so that selection changes after stopping no longer reach the agent.
            /// </summary>
            protected override void OnStopping()
            {
                this.data.CollectedEntriesChanged -= this.OnCollectedEntriesChanged;
                base.OnStopping();
            }

            /// <summary>
            /// Under the read lock, records the report and comment counts and the last collected
            /// count of each tracked type and resource, so the agent can send only newer data. Each
            /// id list and its count list are parallel: index i of one matches index i of the
            /// other.
            /// </summary>
            protected override Task<Stream> DownloadAsync(IProfilerRealTimeServiceClient service)
            {
                List<uint> trackTypes = new List<uint>();
                List<int> trackTypesCounts = new List<int>();

                List<uint> trackResources = new List<uint>();
                List<int> trackResourcesCounts = new List<int>();

                int reportCount;
                int commentCount;
                using (this.data.EnterRead())
                {
                    reportCount = this.data.ReportTimes.TotalCount;

                    foreach (var t in this.data.GetCollectedTypes())
                    {
                        trackTypes.Add(t.Id.Value);
                        trackTypesCounts.Add(this.data.GetLastCollectedCount(t));
                    }

                    foreach (var r in this.data.GetCollectedResources())
                    {
                        trackResources.Add((uint)r.ResourceId);
                        trackResourcesCounts.Add(this.data.GetLastCollectedCount(r));
                    }

                    commentCount = this.data.Comments.Count;
                }

                return Task.Factory.FromAsync<Stream>(
                    service.BeginGetIncrementalRealTimeData(this.Session.Id, this.processId, reportCount, commentCount, trackTypes.ToArray(), trackTypesCounts.ToArray(),
                        trackResources.ToArray(), trackResourcesCounts.ToArray(), null, null),
                    service.EndGetIncrementalRealTimeData);
            }

            /// <summary>
            /// Runs the parse on the event invoker's synchronization context. The task completes
            /// only after the parse, so the loop does not download again until the data has been
            /// applied.
            /// </summary>
            protected override Task ProcessAsync(Stream stream)
            {
                var completionSource = new TaskCompletionSource<object>();
                this.Session.EventInvoker.SyncContext.BeginInvokeAlways(() =>
                {
                    this.ParseIncrementalRealTimeData(stream);
                    completionSource.SetResult(null);
                });

                return completionSource.Task;
            }

            /// <summary>
            /// Parses only while the session is open and the process still has real-time data;
            /// otherwise the stream is just disposed. A read failure is logged and marks the
            /// updater failed, which ends its loop for good.
            /// </summary>
            private void ParseIncrementalRealTimeData(Stream incDataStream)
            {
                if (!this.Session.IsClosed && this.process.RealTimeData != null)
                {
                    using (var ds = new DataStreamReader(incDataStream, true))
                    {
                        try
                        {
                            var reader = this.data.ReadIncremental(ds);
                            data.UpdateCollectedData(reader.ReportTimes, reader.NewEntryTimes, reader.NewEntries);
                            return;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Failed to read incremental real-time data.", ex);
                            this.MarkFailed();
                            return;
                        }
                    }
                }

                incDataStream.Dispose();
            }
        }

        /// <summary>
        /// One instance serves the whole session and polls the buffers of its collected performance
        /// counters.
        /// </summary>
        private class UpdateCollectedPerformanceCountersRealTimeUpdater : RealTimeUpdaterBase
        {
            private readonly PerfCountersRealTimeData data;
            private bool updatingCollected;

            internal UpdateCollectedPerformanceCountersRealTimeUpdater(OnlineLiveProfiledSession profiledSession)
                : base(profiledSession)
            {
                this.data = profiledSession.PerfCountersRealTimeData;
                if (this.data == null)
                    throw new InvalidOperationException("RealTimeUpdater should only be created when real-time data is collected.");
            }

            /// <summary>
            /// Under the read lock, records the report count and each buffer's id with its sample
            /// count, as parallel arrays, so the agent returns only newer samples.
            /// </summary>
            protected override Task<Stream> DownloadAsync(IProfilerRealTimeServiceClient service)
            {
                this.updatingCollected = true;

                List<int> bufferIds = new List<int>();
                List<int> bufferCounts = new List<int>();

                int reportCount;
                using (this.data.EnterRead())
                {
                    reportCount = this.data.ReportTimes.TotalCount;

                    foreach (var buffer in this.data.GetCollectedBuffers())
                    {
                        bufferIds.Add(buffer.BufferId.ToValue());
                        bufferCounts.Add(buffer.SampleCount);
                    }
                }

                return Task.Factory.FromAsync<Stream>(
                    service.BeginGetIncrementalPerfCountersData(this.Session.Id, reportCount, bufferIds.ToArray(), bufferCounts.ToArray(), null, null),
                    service.EndGetIncrementalPerfCountersData);
            }

            /// <summary>
            /// Runs the parse on the event invoker's synchronization context, and the returned task
            /// completes once the parse is done.
            /// </summary>
            protected override Task ProcessAsync(Stream stream)
            {
                var completionSource = new TaskCompletionSource<object>();
                this.Session.EventInvoker.SyncContext.BeginInvokeAlways(() =>
                {
                    this.ParseIncrementalData(stream);
                    this.updatingCollected = false;
                    completionSource.SetResult(null);
                });

                return completionSource.Task;
            }

            /// <summary>
            /// Parses only while the session is open and still holds this same counter data
            /// instance; a replaced instance means the download is ignored and the stream disposed.
            /// Parsed data raises an update notification, and a read failure marks the updater
            /// failed.
            /// </summary>
            private void ParseIncrementalData(Stream incDataStream)
            {
                if (!this.Session.IsClosed && ReferenceEquals(this.Session.PerfCountersRealTimeData, this.data))
                {
                    using (var ds = new DataStreamReader(incDataStream, true))
                    {
                        try
                        {
                            this.data.ReadIncremental(ds);
                            this.data.NotifyDataUpdated();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Failed to read incremental real-time data.", ex);
                            this.MarkFailed();
                            return;
                        }
                    }
                }

                incDataStream.Dispose();
            }
        }
    }
}
