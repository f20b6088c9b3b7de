/*
 * Runs a profiling session whose data lives on a remote agent and keeps a local mirror of it.
 * Commands such as start, stop, snapshot collection and peak reset go through the session service
 * from the connector. Each reply is a SessionSyncData that ApplySyncData merges under the write
 * lock, and a reply is dropped unless its SyncChangeCount is newer. SyncAsync pulls full data by
 * downloading streams and importing snapshots. While real-time collection is on, nested updater
 * objects poll the real-time service on background tasks and apply each increment on the session's
 * EventInvoker synchronization context. A remote Stopped state is recorded locally as Stopping,
 * and HandleStoppedAsync finishes the stop: it stops the updaters, may sync and save, and then
 * reports Stopped.
 */
namespace A {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Metadata.Native;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Client;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.RealTime;
    using GaltaVan.Profiler.RealTime.PerfCounters;
    using GaltaVan.Profiler.Remote;
    using GaltaVan.Profiler.Remote.Client;
    using GaltaVan.Profiler.Remote.Services;
    using GaltaVan.Threading;
    using GaltaVan.IO;
    using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;

    /// <summary>
    /// Most state comes from the agent rather than a local process. The connector field also tells
    /// whether the session is live, because it becomes null once DisconnectAsync has started.
    /// </summary>
    internal class NNS : ActiveSession {
        static readonly ILogger Log = LoggerManager.GetLogger(typeof(NNS));

        /// <summary>
        /// DisconnectAsync sets this to null. While it is null, GetSessionServiceAsync and
        /// GetRealTimeServiceAsync throw InvalidOperationException.
        /// </summary>
        RemoteAgentConnector connector;

        /// <summary>
        /// Downloads sync streams and keeps the latest sync data. Close disposes it right after
        /// starting the disconnect, which does not use it.
        /// </summary>
        SessionSyncDownloader dataSync;

        /// <summary>
        /// Holds the state last applied from the agent, with one exception: a reported Stopped is
        /// recorded as Stopping until HandleStoppedAsync finishes and writes Stopped itself.
        /// </summary>
        ActiveSessionState sessionState;

        /// <summary>
        /// The stop reason and message are overwritten from every applied StateInfo, so they
        /// reflect the latest reply that carried state.
        /// </summary>
        ProfilerStopReason stopReason;
        string stopMessage;
        /// <summary>
        /// A private copy of the agent's peak snapshot list. Each reply is compared with it, so
        /// processes are updated only when the list really changes.
        /// </summary>
        PeakSnapshotInfo[] peakSnapshots;

        /// <summary>
        /// UpdateRealTimeData creates this once, and HandleStoppedAsync stops and drops it.
        /// </summary>
        EntryRealTimeUpdater entryRealTimeUpdater;

        /// <summary>
        /// Holds one updater per process that has real-time data. Keying by process id lets
        /// repeated UpdateRealTimeData calls reuse the existing updater instead of starting a
        /// second polling loop.
        /// </summary>
        readonly Dictionary<SessionProcessId, ProcessRealTimeUpdater> processRealTimeUpdaters
            = new Dictionary<SessionProcessId, ProcessRealTimeUpdater>();

        /// <summary>
        /// Exists only while at least one performance counter is collected. UpdateRealTimeData
        /// stops and discards it when the count falls to zero.
        /// </summary>
        PerfCounterRealtimeUpdater perfCounterRealTimeUpdater;

        readonly RemoteAgentConnectionInfo remoteAgentConnectionInfo;
        readonly IRemoteProfilingCredentialsProvider credentialsProvider;

        /// <summary>
        /// Allows at most one SyncAsync at a time. It is set under the write lock and cleared in
        /// SyncAsync's finally block.
        /// </summary>
        private bool syncing;
        /// <summary>
        /// Fixed ids let ReserveSyncProgress register progress weights that SyncAsync later starts
        /// as child operations under the same ids.
        /// </summary>
        private readonly OpId downloadOpId = new OpId();
        private readonly OpId importOpId = new OpId();
        /// <summary>
        /// Start, stop and snapshot calls pass their long-running remote operation to BoomOp on
        /// this tracker, which yields the SessionSyncData to apply.
        /// </summary>
        private readonly RemoteAsyncOpTracker asyncOpHandler;
        /// <summary>
        /// Set once, under the write lock, by whichever HandleStoppedAsync call claims the stop.
        /// Nothing clears it, so the stop is finished at most once per session.
        /// </summary>
        private bool stopHandled;

        /// <summary>
        /// HandleStoppedAsync completes this with true in its finally block. Callers that did not
        /// claim the stop await it, so they return only after the stop has finished.
        /// </summary>
        private TaskCompletionSource<bool> stopTask;

        internal NNS(
            SessionId sessionId,
            RemoteAgentConnector connector,
            ProfilerComparison sessionCompare,
            bool sessionPlayback,
            ISessionFileTracker fileTracker,
            IPropertiesProvider sessionPropertyProvider)
            : base(sessionId, sessionCompare, sessionPlayback, false, MK.S, fileTracker, sessionPropertyProvider) {
            // The connector is required. Its connection info, credentials provider and operation
            // tracker are captured once here and never refreshed.
            Check.ArgumentNotNull(connector, "connector");
            this.connector = connector;
            this.remoteAgentConnectionInfo = connector.ConnectionInfo;
            this.credentialsProvider = this.connector.CredentialsProvider;
            this.asyncOpHandler = connector.AsyncOpTracker;

            this.dataSync = new SessionSyncDownloader(this.Id, connector);
            // Connect runs inside the constructor, so any exception it throws propagates out of
            // the constructor, and a constructed session has already asked the agent to connect.
            this.connector.Connect();
            // Changes to the collected counters rebuild the real-time updaters, which can start or
            // discard the performance counter updater.
            this.RealTimeData.CollectedCountersChanged += this.OnCollectedCountersChanged;
        }

        /// <summary>
        /// Shared by every instance. CollectSnapshotAsync and CollectPendingPeakSnapshotAsync add
        /// it as a child operation of their progress.
        /// </summary>
        private static readonly OpId cpMemOpInfo = new OpId();

        internal RemoteAgentConnector Connector { get => this.connector; }

        /// <summary>
        /// Runs on the raising thread. The rebuild is queued to the thread pool, so this handler
        /// returns without waiting for the write lock that UpdateRealTimeData takes.
        /// </summary>
        private void OnCollectedCountersChanged(object sender, EventArgs e) {
            if(this.CollectRealTime) {
                ThreadPool.QueueUserWorkItem(this.HandleCollectedCountersChanged);
            }
        }

        public override RemoteAgentConnectionInfo RemoteAgentConnectionInfo {
            get { return this.remoteAgentConnectionInfo; }
        }

        public override IRemoteProfilingCredentialsProvider CredentialsProvider {
            get { return this.credentialsProvider; }
        }

        internal override void OnStarting() {
            base.OnStarting();

            // The updaters start off the calling thread. OnSessionStateChanged also calls
            // UpdateRealTimeData when Running is reported, and both calls reuse the same updater
            // objects.
            if(this.CollectRealTime)
                ThreadPool.QueueUserWorkItem(this.StartUpdateRealTimeData);
        }

        /// <summary>
        /// The base class closes first. The remote disconnect is then started but not awaited, and
        /// dataSync is disposed while the disconnect may still be in progress.
        /// </summary>
        internal override void Close() {
            base.Close();

            this.DisconnectAsync();

            this.dataSync.Dispose();
        }

        /// <summary>
        /// Starts the remote disconnect without being awaited by Close, so errors are only logged
        /// here. The connector field is cleared first so that later calls to GetSessionServiceAsync
        /// or GetRealTimeServiceAsync throw instead of using a connector that is being torn down.
        /// </summary>
        private async Task DisconnectAsync() {
            // The connector and session id are read before the field is cleared, so the disconnect
            // still reaches the agent even though new service requests are already refused.
            var agentConnector = this.connector;
            var sessionId = this.SessionFile.SessionId;

            this.connector = null;
            // Nothing is sent to the agent when there is no connector or the session id is Empty.
            if(agentConnector != null && sessionId != SessionId.Empty) {
                try {
                    var sessionService = await agentConnector.GetSessionServiceAsync(CancellationToken.None).ConfigureAwait(false);
                    if(sessionService != null) {
                        // The session disconnect and the connector disconnect are in separate try
                        // blocks. A failed session disconnect is logged and the connector is still
                        // disconnected.
                        await Task.Factory.FromAsync(sessionService.BeginDisconnectSession(sessionId, null, null), sessionService.EndDisconnectSession).ConfigureAwait(false);
                    }
                } catch(Exception ex) {
                    Log.Error("Failed to disconnect remote session.", ex);
                }

                try {
                    agentConnector.Disconnect();
                } catch(Exception ex) {
                    Log.Error("Failed to disconnect remote agent connector.", ex);
                }
            }
        }

        /// <summary>
        /// A remote session can only be saved through PrepareSaveAsync, which syncs the chosen
        /// snapshots first. This synchronous path always throws.
        /// </summary>
        internal override void PrepareSave(SnapShotSaveSelection[] selections, bool extraInfo) {
            throw new NotImplementedException("Cannot save a remote session synchronously.");
        }

        /// <summary>
        /// When the state becomes Running, the real-time updaters are started or refreshed on the
        /// current thread. Other states only go to the base handler.
        /// </summary>
        internal override void OnSessionStateChanged(SessionStateEventArgs e) {
            base.OnSessionStateChanged(e);
            if(e.State == ActiveSessionState.Running) {
                if(this.CollectRealTime) {
                    this.UpdateRealTimeData();
                }
            }
        }

        /// <summary>
        /// The session service is resolved before the counter check, so an unavailable agent is
        /// reported ahead of disabled performance counter collection.
        /// </summary>
        public override async Task AddPerfCounterAsync(string perfCounterPath, OpInfoToken opInfo) {
            using(Logger.LogScope(Log, "AddPerfCounterAsync")) {
                var sessionService = await this.GetSessionServiceAsync(opInfo);
                var perfCountersData = this.RealTimeData.PerfCountersRealTimeData;
                if(perfCountersData == null)
                    throw new ProfilerException("Cannot add performance counter unless performance counter real-time collection is enabled.");

                try {
                    var asyncResult = sessionService.BeginAddPerfCounter(this.Id, perfCounterPath, null, null);
                    var addedCounter = await Task.Factory.FromAsync(asyncResult, sessionService.EndAddPerfCounter);
                    // A null reply from the agent leaves the local counter list unchanged. A
                    // non-null counter is added to it.
                    if(addedCounter != null)
                        perfCountersData.AddCollectedCounters(addedCounter);
                } catch(Exception ex) {
                    // HandleRemoteException either throws a translated ProfilerException or
                    // returns false, so an untranslated exception is rethrown unchanged.
                    if(!HandleRemoteException(ex))
                        throw;
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string GetConnectorPipeName(ProfileProcessStartInfo startInfo) {
            throw new NotSupportedException();
        }

        public override Task RemovePerfCounterAsync(string perfCounterPath, OpInfoToken opInfo) {
            throw new NotImplementedException();
        }

        private void UpdateRealTimeData() {
            // The write lock serialises this method between the thread pool callbacks and the
            // state change handler that all call it, so no duplicate updaters are created.
            using(var l = this.EnterWrite()) {
                if(this.entryRealTimeUpdater == null) {
                    this.entryRealTimeUpdater = new EntryRealTimeUpdater(this);
                    this.entryRealTimeUpdater?.Start();
                }

                foreach(var p in this.SessionFile.ProcessHeaders) {
                    var procId = p.ProcessId;
                    ProcessRealTimeUpdater updater;
                    if(!this.processRealTimeUpdaters.TryGetValue(procId, out updater)) {
                        var process = this.GetProcess(procId);
                        // A process gets an updater only if it exists and already has real-time
                        // data. Otherwise updater stays null and nothing starts for it.
                        if(process != null && process.RealTimeData != null) {
                            updater = new ProcessRealTimeUpdater(this, procId);
                            this.processRealTimeUpdaters[p.ProcessId] = updater;
                        }
                    }
                    // Start does nothing on an updater that is already enabled, so repeated calls
                    // do not create extra polling loops.
                    if(updater != null)
                        updater.Start();
                }
                if(this.RealTimeData.PerfCountersRealTimeData != null) {
                    // Example: when the last collected counter is removed the count is 0, so the
                    // updater is stopped and discarded. Adding a counter later builds a fresh one.
                    if(this.RealTimeData.PerfCountersRealTimeData.CollectedCounters.Count > 0) {
                        if(this.perfCounterRealTimeUpdater == null) {
                            this.perfCounterRealTimeUpdater = new PerfCounterRealtimeUpdater(this);
                        }
                        this.perfCounterRealTimeUpdater.Start();
                    } else {
                        this.perfCounterRealTimeUpdater?.Stop();
                        this.perfCounterRealTimeUpdater = null;
                    }
                }
            }
        }

        /// <summary>
        /// Set only after the final real-time sync in HandleStoppedAsync succeeds. It stays false
        /// if that sync fails or is not needed.
        /// </summary>
        internal bool HasEndSync { get; private set; }

        /// <summary>
        /// ApplySyncData queues this when the agent reports Stopped. It returns early if the state
        /// is no longer Stopping or another path has already claimed the stop.
        /// </summary>
        private async Task StopSessionAsync(AsyncOp stopOp) {
            try {
                using(this.EnterWrite()) {
                    if(this.sessionState != ActiveSessionState.Stopping || this.stopHandled)
                        return;
                }
                this.RE(stopOp);
                try {
                    await this.HandleStoppedAsync(stopOp.OpInfo.Token);
                } finally {
                    this.ModifyLock.Exit();
                }
            } catch(Exception) {
                // Ignore errors.
            }
        }

        /// <summary>
        /// Exactly one caller claims the stop, by setting stopHandled while the state is Stopping,
        /// and only that caller stops the updaters and syncs or saves. Any other caller that
        /// arrives before Stopped awaits stopTask and returns once the claiming caller's finally
        /// block completes it. A caller that arrives after Stopped returns at once.
        /// </summary>
        private async Task HandleStoppedAsync(OpInfoToken opInfo) {
            bool waitForStop = false;
            using(this.EnterWrite()) {
                if(this.sessionState == ActiveSessionState.Stopped)
                    return;
                if(this.sessionState != ActiveSessionState.Stopping || this.stopHandled) {
                    // A waiter reuses a pending stopTask set earlier by StopAsync, so the task
                    // captured there is the one completed in the finally block.
                    if(this.stopTask == null || this.stopTask.Task.IsCompleted)
                        this.stopTask = new TaskCompletionSource<bool>();
                    waitForStop = true;
                } else {
                    this.stopHandled = true;
                }
            }

            if(waitForStop) {
                await this.stopTask.Task;
                return;
            }

            try {
                // The polling loops are stopped and released before the final sync, so none of
                // them keeps downloading increments during it.
                foreach(var updater in this.processRealTimeUpdaters.Values) {
                    updater.Stop();
                }
                this.processRealTimeUpdaters.Clear();
                this.perfCounterRealTimeUpdater?.Stop();
                this.perfCounterRealTimeUpdater = null;
                this.entryRealTimeUpdater?.Stop();
                this.entryRealTimeUpdater = null;

                string sessionFileName = this.GetAutosaveFilePath();
                // There are two independent reasons to act here. Real-time collection calls for a
                // final sync that includes real-time data, and the SaveSession end action calls
                // for an autosave. When neither applies, only the updaters are stopped.
                if(this.Settings.SessionEndAction == SessionEndAction.SaveSession || this.SessionFile.CollectRealTime) {
                    if(this.SessionFile.CollectRealTime) {
                        var syncOptions = new QuerySessionOptions();
                        syncOptions.IncludeRealTime = true;
                        try {
                            await this.SyncAsync(syncOptions, opInfo);
                            this.HasEndSync = true;
                        } catch(Exception ex) {
                            if(ExceptionManager.IsFatalException(ex))
                                throw;
                            Log.Error("Failed to synchronize session in HandleStopped.", ex);
                            // Returning here skips the save. The finally block still marks the
                            // session Stopped and completes stopTask, so waiters are released.
                            return;
                        }
                    }

                    if(this.Settings.SessionEndAction == SessionEndAction.SaveSession) {
                        try {
                            await this.SaveAsync(sessionFileName, (SnapShotSaveSelection[])null, true, opInfo);
                        } catch(Exception ex) {
                            if(ExceptionManager.IsFatalException(ex))
                                throw;
                            // A failed save is only logged, and the session still ends as Stopped.
                            Log.Error(string.Format("Failed to save session file '{0}'", sessionFileName), ex);
                        }
                    }
                }
            } finally {
                // Stopped is written before the event is raised and before stopTask completes, so
                // event handlers and awaiting callers both see the final state.
                this.sessionState = ActiveSessionState.Stopped;
                // The task source present before the handlers run is the one that gets completed.
                var pendingStop = this.stopTask;
                this.OnSessionStateChanged(new SessionStateEventArgs(ActiveSessionState.Stopped));
                if(pendingStop != null)
                    pendingStop.SetResult(true);
            }
        }

        internal override async Task PrepareSaveAsync(SnapShotSaveSelection[] selections, bool extraInfo, OpInfoToken opInfo) {
            // Example: selections for snapshots 2 and 5 give the list [2, 5]. Null selections take
            // the number of every snapshot header. Only these snapshots are requested in the sync.
            var snapshotNumbers = new List<int>();
            if(selections != null) {
                foreach(var selection in selections) {
                    snapshotNumbers.Add(selection.SnapshotHeader.SnapShotNumber);
                }
            } else {
                foreach(var snapshotHeader in this.SessionFile.GetSnapshotHeaders()) {
                    snapshotNumbers.Add(snapshotHeader.SnapShotNumber);
                }
            }

            var syncOptions = new QuerySessionOptions() { IncludeSnapshots = snapshotNumbers };
            await this.SyncAsync(syncOptions, opInfo);
        }

        /// <summary>
        /// Only one sync may run at a time; a second caller gets InvalidOperationException instead
        /// of waiting. Steps: download, check for cancellation, apply the session state, import the
        /// snapshot data, then pass the result to dataSync.SyncDataAndStreamsApplied. The syncing flag is cleared even on
        /// failure.
        /// </summary>
        internal override async Task SyncAsync(QuerySessionOptions syncOptions, OpInfoToken opInfo) {
            using(Logger.LogScope(Log, "SyncAsync")) {
                using(this.EnterWrite()) {
                    if(this.syncing) {
                        throw new InvalidOperationException("Session is already being synchronized");
                    }
                    this.syncing = true;
                }
                try {
                    var downloadOp = opInfo.StartChildOp(this.downloadOpId, "Downloading session data", ProgressType.Unknown, false);
                    VersionedAppliedSyncData syncResult;
                    // EnterBusy covers only the download. Applying and importing happen outside
                    // it.
                    using(this.EnterBusy()) {
                        syncResult = await this.dataSync.DownloadSyncStreamsAsync(syncOptions, downloadOp);
                    }
                    // If the operation was cancelled during the download, this throws before any
                    // downloaded data is applied, and the finally block still clears syncing.
                    opInfo.CheckCancelled();

                    var syncData = syncResult.SyncData;
                    // The session state, and with it the snapshot headers from the reply, is
                    // applied before the import, because ImportSyncedData walks the session's
                    // snapshot headers.
                    this.ApplySyncData(syncData);

                    var importOp = opInfo.StartChildOp(this.importOpId, "Processing downloaded session data", ProgressType.Unknown, false);
                    this.ImportSyncedData(syncResult.StreamProvider, syncResult.SnapshotStates, importOp);
                    // Reached only after the import succeeds. A failed import skips this
                    // notification.
                    this.dataSync.SyncDataAndStreamsApplied(syncResult);
                } finally {
                    // syncing is cleared without taking the write lock.
                    this.syncing = false;
                }
            }
        }

        internal override void ReserveSyncProgress(OpInfoToken opInfo) {
            // Reserves the progress weights for the two child steps started in SyncAsync: download at 5 s
            // and import at 1 s.
            opInfo.AddChildOp(this.downloadOpId, TimeSpan.FromSeconds(5));
            opInfo.AddChildOp(this.importOpId, TimeSpan.FromSeconds(1));
        }

        public override async Task StartAsync(TimeSpan connectTimeout, OpInfoToken opInfo) {
            // The whole start runs under the modify lock. The current SyncChangeCount is sent with
            // the request, and the reply goes through ApplySyncData like any other sync.
            using(var l = this.EnterModifyLock()) {
                using(Logger.LogScope(Log, "StartAsync")) {
                    var sessionService = await this.GetSessionServiceAsync(opInfo);
                    
                    try {
                        SessionSyncData syncData;
                        using(this.EnterBusy()) {
                            var startOp = await Task.Factory.FromAsync(
                                sessionService.BeginStart(this.Id, connectTimeout, this.SyncChangeCount, null, null),
                                sessionService.EndStart).ConfigureAwait(false);
                            syncData = await this.asyncOpHandler.BoomOp<SessionSyncData>(startOp, opInfo).ConfigureAwait(false);
                        }

                        Log.Info("StartAsync->ApplySyncData");
                        this.ApplySyncData(syncData);
                        // ApplyReportedSettings is evaluated after the reply's settings were
                        // applied, and its result sets instance tracking.
                        this.RealTimeData.SetInstanceTracking(this.ApplyReportedSettings());
                    } catch (Exception ex) {
                        if(!HandleRemoteException(ex))
                            throw;
                    }
                }
            }
        }

        /// <summary>
        /// BulkReadGcLatency.Enter and Exit bracket the whole import and run even when it fails. If the import throws,
        /// the session data built here is disposed before the exception is rethrown. Snapshots with
        /// no downloaded contents are skipped.
        /// </summary>
        private void ImportSyncedData(ITempStreamProvider importData, IDictionary<int, SnapshotDownloadState> snapshotContents, OpInfoToken opInfo) {
            // Declared outside the try so that the catch block can dispose whatever MU.E returned
            // before the failure.
            MU sessionData = null;
            BulkReadGcLatency.Enter();
            try {
                sessionData = MU.E(importData);
                this.AttachSessionData(sessionData, this.stopHandled, true);
                foreach(SnapshotHeader snapshotHeader in this.SessionFile.GetAllSnapshotHeaders()) {
                    SnapshotDownloadState contents;
                    // For a snapshot number missing from the dictionary, TryGetValue leaves
                    // contents at its default value, which the next check treats as nothing to
                    // import.
                    snapshotContents.TryGetValue(snapshotHeader.SnapShotNumber, out contents);
                    if(contents != default(SnapshotDownloadState)) {
                        // Each process of a downloaded snapshot is imported separately.
                        foreach(ProcessSnapshotHeader processSnapshotHeader in snapshotHeader.Processes) {
                            this.SnapshotImporter.W();
                            try {
                                this.SnapshotImporter.J(processSnapshotHeader, importData, contents, opInfo);
                            } finally {
                                // SnapshotImporter.F runs even if J throws, so every W call is paired with an F
                                // call.
                                this.SnapshotImporter.F(null, null, opInfo);
                            }
                        }
                    }
                }
                // OnSnapshotsRead and ReleaseFinalData run once, after all snapshots have been
                // imported.
                this.OnSnapshotsRead();
                this.ReleaseFinalData();
            } catch {
                if(sessionData != null) {
                    sessionData.Dispose();
                }
                throw;
            } finally {
                BulkReadGcLatency.Exit();
            }
        }

        /// <summary>
        /// Sets data about the session to the session.
        /// </summary>
        /// <param name="sessionSync">The sync data about the remote session.</param>
        internal void ApplySyncData(SessionSyncData sessionSync) {
            // EventInvoker stays suspended for the whole update and is resumed in finally, even if
            // applying throws.
            EventInvoker.Suspend();
            try {
                // dataSync receives every reply, including replies that the change-count check
                // below ignores.
                this.dataSync.UpdateSessionSyncData(sessionSync);
                using(var l = this.EnterWrite()) {
                    // The data is applied only if its SyncChangeCount is newer than the session's own. A stale or
                    // duplicate reply, for example one with count 7 when the session's is already 9, is
                    // ignored, and the session's count never moves backward.
                    if(sessionSync.SyncChangeCount > this.SyncChangeCount) {
                        // Each part of a reply is optional. A null header, settings object or
                        // start info list leaves the current value in place.
                        if(sessionSync.Header != null) {
                            this.SetSessionFileHeader(sessionSync.Header);
                        }
                        if(sessionSync.Settings != null) {
                            this.Settings.Assign(new SessionSettings(sessionSync.Settings));
                        }

                        if(sessionSync.StartInfos != null) {
                            this.SetStartProcesses(Array.ConvertAll(sessionSync.StartInfos, ProfilerProject.ToStartInfo));
                        }

                        var stateChanged = false;
                        var stateInfo = sessionSync.StateInfo;
                        if(stateInfo != null) {
                            // While the stop is unclaimed, a remote Stopped is recorded as
                            // Stopping and StopSessionAsync is queued, so HandleStoppedAsync
                            // finishes the stop and writes Stopped later. Once stopHandled is set,
                            // Stopped is recorded directly.
                            var sState = (ActiveSessionState)stateInfo.State;
                            if(sState == ActiveSessionState.Stopped && !this.stopHandled) {
                                this.RunAsOperation(this.StopSessionAsync);
                                sState = ActiveSessionState.Stopping;
                            }
                            // The comparison uses the converted state, so a second Stopped reply
                            // that is turned into Stopping again raises no event.
                            stateChanged = this.sessionState != sState;
                            this.sessionState = sState;

                            this.stopMessage = stateInfo.StopMessage;
                            this.stopReason = (ProfilerStopReason)stateInfo.StopReason;
                        }

                        // Example: a PeakSnapshotChangeCount of 0 skips this block even if the
                        // arrays differ. When it is not 0 and the lists differ, each profiled
                        // process gets the first entry with its id, or null if there is none.
                        if(sessionSync.PeakSnapshotChangeCount != 0 && !ArrayHelpers.ArrayEquals(this.peakSnapshots, sessionSync.PeakSnapshots)) {
                            // ToArray makes a new array, so the session's list is separate from
                            // the reply's array.
                            this.peakSnapshots = sessionSync.PeakSnapshots != null ? sessionSync.PeakSnapshots.ToArray() : null;
                            var processes = this.GetProfiledProcesses();
                            for(int i = 0; i < processes.Length; i++) {
                                var process = processes[i];
                                process.PeakSnapshot = this.peakSnapshots != null ? this.peakSnapshots.FirstOrDefault(ps => ps.ProcessId == process.Id) : (PeakSnapshotInfo)null;
                            }

                            this.OnPeakSnapshotChanged(EventArgs.Empty);
                        }

                        if(sessionSync.PerfCountersChangeCount != 0) {
                            this.RealTimeData.PerfCountersRealTimeData.SetCollectedCounters(sessionSync.CollectedPerfCounters);
                        }

                        // SyncChangeCount is updated before the state event is raised, so handlers that read SyncChangeCount
                        // see the new count.
                        this.SyncChangeCount = sessionSync.SyncChangeCount;

                        if(stateChanged) {
                            this.OnSessionStateChanged(new SessionStateEventArgs(this.sessionState));
                        }
                    }
                }
            } finally {
                EventInvoker.Resume();
            }
        }

        /// <summary>
        /// Merges the remote header into the session. Processes that are not yet known are added;
        /// known ones get their headers updated. MarkModified runs only when UpdateSnapshotHeaders reports that the snapshot
        /// headers changed.
        /// </summary>
        private void SetSessionFileHeader(GaltaVan.NetMemProfiler.Core.Serialization.SessionFileHeader header) {
            var sessionFile = this.SessionFile;
            sessionFile.TakeReportedHeader(header);

            var procProcesses = this.GetProfiledProcesses();
            foreach(var procHeader in header.ProcessHeaders) {
                var sessionProcId = new SessionProcessId(procHeader.ProcessNo);
                // SingleOrDefault throws InvalidOperationException if more than one profiled
                // process has this id. A process with no match is added as new.
                var process = procProcesses.SingleOrDefault(p => p.Id == sessionProcId);
                if(process == null) {
                    var newProcess = new ProfiledProcess(this, new ProcessHeader(procHeader, false));
                    this.AddProcess(newProcess);
                } else {
                    process.Header.UpdateFrom(procHeader);
                }
            }

            if(sessionFile.UpdateSnapshotHeaders(header.SnapshotHeaders))
                this.MarkModified();
        }

        public override void QuickStop() {
            using(Logger.LogScope(Log, "QuickStop")) {
                throw new NotImplementedException();
            }
        }

        public override async Task StopAsync(OpInfoToken opInfo) {
            // The modify lock is held for the whole method, including the final wait for the stop
            // to finish.
            using(this.ModifyLock.Enter()) {
                using (Logger.LogScope(Log, "StopAsync")) {
                    // A new stopTask is created before the remote call. HandleStoppedAsync,
                    // whether reached from here or from StopSessionAsync, reuses a pending task,
                    // so this is the task that gets completed.
                    this.stopTask = new TaskCompletionSource<bool>();
                    Task stoppedTask = null;
                    try {
                        SessionSyncData syncData;
                        using(this.EnterBusy()) {
                            var sessionService = await this.GetSessionServiceAsync(opInfo);
                            var stopOp = await Task.Factory.FromAsync(sessionService.BeginStop, sessionService.EndStop,
                                this.Id, this.SyncChangeCount, null);
                            syncData = await this.asyncOpHandler.BoomOp<SessionSyncData>(stopOp, opInfo);
                        }

                        using(this.EnterWrite()) {
                            // The task is captured only when the session is not already Stopped,
                            // because a stopped session has nothing left to wait for.
                            if(this.sessionState != ActiveSessionState.Stopped)
                                stoppedTask = this.stopTask.Task;
                        }

                        Log.Info("StopAsync->ApplySyncData");
                        // Applying the reply may change the state to Stopping and queue
                        // StopSessionAsync.
                        this.ApplySyncData(syncData);

                        bool stopping = false;
                        using(this.EnterWrite()) {
                            stopping = this.sessionState == ActiveSessionState.Stopping;
                        }
                        if(stopping) {
                            // Both this call and a queued StopSessionAsync may reach
                            // HandleStoppedAsync. Whichever sets stopHandled first finishes the
                            // stop, and the other waits on stopTask.
                            await this.HandleStoppedAsync(opInfo);
                        }
                    } catch (Exception ex) {
                        // HandleRemoteException throws a translated error itself. Otherwise the
                        // original exception is rethrown.
                        HandleRemoteException(ex);
                        throw;
                    }

                    // If the reply did not yet report a stop, this wait lasts until a later sync
                    // reports Stopped and the stop is finished.
                    if(stoppedTask != null) {
                        await stoppedTask;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of the newest snapshot whose collection kind equals snapshotGC, or 0
        /// if there is none.
        /// </summary>
        public override async Task<int> CollectSnapshotAsync(
            string name, ICollection<ProfiledProcess> snapshotProcesses, SnapshotCollection snapshotGC,
            OpInfoToken opInfo) {
            Log.Info("Begin CollectSnapshotAsync");
            opInfo.Start("Collecting snapshot", true);

            using(var l = this.EnterModifyLock()) {
                IProfilerSessionServiceClient sessionService;
                using(this.EnterBusy()) {
                    sessionService = await this.GetSessionServiceAsync(opInfo);
                }
                opInfo.AddChildOp(cpMemOpInfo);

                try {
                    SessionProcessId[] procIds = null;
                    // When processes is null or empty, procIds stays null and the request is sent
                    // with a null process list.
                    if(snapshotProcesses != null && snapshotProcesses.Count > 0) {
                        procIds = snapshotProcesses.Select(p => p.Id).ToArray();
                    }

                    SessionSyncData syncData;
                    using(this.EnterBusy()) {
                        var asyncResult = sessionService.BeginCollectSnapshot(this.Id, name, procIds, SerialConverters.Convert(snapshotGC), this.SyncChangeCount, null, null);
                        var startOp = await Task.Factory.FromAsync(asyncResult, sessionService.EndCollectSnapshot).ConfigureAwait(false);
                        syncData = await this.asyncOpHandler.BoomOp<SessionSyncData>(startOp, opInfo).ConfigureAwait(false);
                    }

                    int snapshotNo = 0;
                    using(this.EnterWrite()) {
                        Log.Info("CollectSnapshotAsync->ApplySyncData");
                        this.ApplySyncData(syncData);

                        var snapshotHeaders = this.SessionFile.GetSnapshotHeaders(false);
                        if(snapshotHeaders.Length > 0) {
                            // Example: headers 3, 4 and 5, where only 4 used snapshotGC. Scanning
                            // from the end skips 5 and returns 4.
                            for(int i = snapshotHeaders.Length - 1; i >= 0; i--) {
                                if(snapshotHeaders[i].SnapshotGC == snapshotGC) {
                                    snapshotNo = snapshotHeaders[i].SnapShotNumber;
                                    break;
                                }
                            }
                        }
                    }

                    // Auto-compare runs only when a matching snapshot was found.
                    if(snapshotNo != 0 && this.AutoCompare) {
                        using(this.EnterBusy()) {
                            await this.CompareWithPreviousSnapshotAsync(snapshotNo, opInfo);
                        }
                    }
                    return snapshotNo;
                } catch(Exception ex) {
                    HandleRemoteException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Nested AggregateExceptions are walked recursively. The first inner fault or remoting
        /// error throws its translation, which ends the walk. When nothing is translated, the
        /// method returns false.
        /// </summary>
        internal static bool HandleRemoteException(Exception exception) {
            if(exception is AggregateException ae) {
                foreach(var e in ae.InnerExceptions) {
                    HandleRemoteException(e);
                }
            } else if(exception is FaultException<ProfilerFault> faultEx) {
                throw ProfilerException.FromFault(faultEx.Detail);
            } else if(ExceptionManager.IsRemotingException(exception)) {
                throw new ProfilerException("Communication error with the remote machine.\nPlease check the connection.");
            } 
            return false;
        }

        internal async Task<IProfilerSessionServiceClient> GetSessionServiceAsync(OpInfoToken opInfo) {
            // The connector is null once DisconnectAsync has started, which is why this reports
            // that no remote session exists.
            if(this.connector == null) {
                throw new InvalidOperationException("No remote session exists, it is probably stopped.");
            }
            // The connector receives the operation's cancellation token. A null service means the
            // agent is unavailable.
            var session = await this.connector.GetSessionServiceAsync(opInfo.CancellationToken).ConfigureAwait(false);
            if(session == null) {
                throw new ProfilerException("Remote agent is not available.");
            }

            return session;
        }

        internal async Task<IProfilerRealTimeServiceClient> GetRealTimeServiceAsync(OpInfoToken opInfo) {
            if(this.connector == null) {
                throw new InvalidOperationException("No remote session exists, it is probably stopped.");
            }
            var session = await this.connector.GetRealTimeServiceAsync(opInfo.CancellationToken).ConfigureAwait(false);
            if(session == null) {
                throw new ProfilerException("Remote agent is not available.");
            }

            return session;
        }

        public override void ResumeMemoryLeaksReports(ProfiledProcess process) {
            throw new NotImplementedException();
        }

        public override string StopMessage {
            get { return this.stopMessage; }
        }

        public override ProfilerStopReason StopReason {
            get { return this.stopReason; }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it, and every failure, a missing
        /// service included, is only logged. A new OpInfo is used, so no cancellation from the
        /// caller applies.
        /// </summary>
        public override async void ResetPeakSnapshot() {
            using(Logger.LogScope(Log, "ResetPeakSnapshotAsync")) {
                try {
                    var resetOp = new OpInfo();
                    var sessionService = await this.GetSessionServiceAsync(resetOp.Token);
                    var asyncResult = sessionService.BeginResetPeakSnapshot(this.Id, this.SyncChangeCount, null, null);
                    var syncData = await Task.Factory.FromAsync(asyncResult, sessionService.EndResetPeakSnapshot);
                    using(this.EnterWrite()) {
                        Log.Info("ResetPeakSnapshot->ApplySyncData");
                        this.ApplySyncData(syncData);
                    }
                } catch(Exception ex) {
                    Log.Error("Error when calling remote ResetPeakSnapshot", ex);
                }
            }
        }

        /// <summary>
        /// Follows the same flow as CollectSnapshotAsync. The newest Peak snapshot is looked up
        /// only to drive auto-compare, and nothing is returned.
        /// </summary>
        public override async Task CollectPendingPeakSnapshotAsync(OpInfoToken opInfo) {
            Log.Info("Begin CollectPendingPeakSnapshotAsync");
            opInfo.Start("Collecting peak snapshot", true);
            using(var l = this.EnterModifyLock()) {
                IProfilerSessionServiceClient sessionService;
                using(this.EnterBusy()) {
                    sessionService = await this.GetSessionServiceAsync(opInfo);
                }
                opInfo.AddChildOp(cpMemOpInfo);

                try {
                    SessionSyncData syncData;
                    using(this.EnterBusy()) {
                        var asyncResult = sessionService.BeginCollectPendingPeakSnapshot(this.Id, this.SyncChangeCount, null, null);
                        var startOp = await Task.Factory.FromAsync(asyncResult, sessionService.EndCollectPendingPeakSnapshot).ConfigureAwait(false);
                        syncData = await this.asyncOpHandler.BoomOp<SessionSyncData>(startOp, opInfo).ConfigureAwait(false);
                    }

                    // A result of 0 means no Peak snapshot header exists after the reply was
                    // applied.
                    int snapshotNo = 0;
                    using(this.EnterWrite()) {
                        Log.Info("CollectPendingPeakSnapshotAsync->ApplySyncData");
                        this.ApplySyncData(syncData);

                        var snapshotHeaders = this.SessionFile.GetSnapshotHeaders(false);
                        if(snapshotHeaders.Length > 0) {
                            for(int i = snapshotHeaders.Length - 1; i >= 0; i--) {
                                if(snapshotHeaders[i].SnapshotGC == SnapshotCollection.Peak) {
                                    snapshotNo = snapshotHeaders[i].SnapShotNumber;
                                    break;
                                }
                            }
                        }
                    }

                    if(snapshotNo != 0 && this.AutoCompare) {
                        using(this.EnterBusy()) {
                            await this.CompareWithPreviousSnapshotAsync(snapshotNo, opInfo);
                        }
                    }
                } catch (Exception e) {
                    HandleRemoteException(e);
                    throw;
                }
            }
        }

        public override ActiveSessionState State {
            get { return this.sessionState; }
        }

        /// <summary>
        /// A remote session returns null process info, reports no debug snapshots and ignores
        /// invalidation.
        /// </summary>
        public override ProcessInfo GetProcessInfo(SessionProcessId processId) {
            return null;
        }

        public override bool HasDebugSnapshot(int procId) {
            return false;
        }
        public override void InvalidateDebugSnapshot(int procId) {
        }

        public override DataAccessLibrarySettings DataAccessLibrarySettings {
            get { return null; }
            // Only null is accepted, and any other value throws.
            set {
                if(value != null)
                    throw new InvalidOperationException("Cannot assign DataAccessLibrarySettings to a remote session");
            }
        }

        /// <summary>
        /// Blocks the calling thread until BackgroundWorkBegin signals the event, so if the
        /// callback never sets it, this call never returns. With no callbacks it returns at once.
        /// </summary>
        internal override void OnBackgroundOperationStarted(AsyncOp bgOp) {
            if(this.SessionCallbacks != null) {
                using(var evt = new ManualResetEvent(false)) {
                    SessionCallbacks.BackgroundWorkBegin(bgOp, evt);
                    evt.WaitOne();
                }
            }
        }

        internal override ORS[] MB() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Because the method is async void, the caller is not blocked. It fetches sync data for
        /// the given local and remote change counts and applies it. Remoting errors are dropped and
        /// any other error goes to ExceptionManager.UnexpectedException.
        /// </summary>
        internal async void UpdateSessionChangeCount(int changeCount, int remoteChangeCount) {
            try {
                Log.Info("HandleSessionSyncDataGenerated->GetSessionSyncDataAsync");
                var data = await dataSync.GetSessionSyncDataAsync(changeCount, remoteChangeCount);
                Log.Info("HandleSessionSyncDataGenerated->ApplySyncData");
                this.ApplySyncData(data);
            } catch(Exception ex) {
                if(!ExceptionManager.IsRemotingException(ex))
                    ExceptionManager.UnexpectedException(ex);
            }
        }

        internal void DiscardSessionSyncData(Guid token) {
            try {
                // The token goes to dataSync.UpdateStreamAvailable, with the same error handling
                // as UpdateSessionChangeCount.
                this.dataSync.UpdateStreamAvailable(token);
            } catch(Exception ex) {
                if(!ExceptionManager.IsRemotingException(ex)) {
                    ExceptionManager.UnexpectedException(ex);
                }
            }
        }

        /// <summary>
        /// Both thread pool callbacks ignore their state argument and rebuild the updaters.
        /// </summary>
        private void StartUpdateRealTimeData(object state) {
            this.UpdateRealTimeData();
        }
        private void HandleCollectedCountersChanged(object state) {
            this.UpdateRealTimeData();
        }

        #region Private AsyncWorker classes

        /// <summary>
        /// Base of the updaters. Start and Stop toggle a volatile enabled flag, while StopSession
        /// and CancelSession set flags that nothing clears, so after either one the updater stays
        /// inactive even if started again.
        /// </summary>
        private abstract class UpdateRealTimeDataTask {
            private bool enabled;
            private bool canceled;
            private bool exceptionOccured;
            private readonly NNS owner;

            internal UpdateRealTimeDataTask(NNS session) {
                Check.ArgumentNotNull(session, "session");
                this.owner = session;
            }

            internal NNS session {
                get { return this.owner; }
            }

            protected bool Enabled {
                get { return Volatile.Read(ref this.enabled); }
            }

            protected bool Running {
                // Running requires the updater to be enabled, with no read error and no
                // cancellation recorded. The polling loop checks it before every round.
                get { return this.Enabled && !this.exceptionOccured && !Volatile.Read(ref this.canceled); }
            }

            /// <summary>
            /// Only the change from disabled to enabled calls OnStart, and only if no error or
            /// cancellation has been recorded. Start on an updater that is already enabled does
            /// nothing.
            /// </summary>
            internal void Start() {
                if(!this.Enabled) {
                    Volatile.Write(ref this.enabled, true);

                    if(this.Running) {
                        this.OnStart();
                    }
                }
            }

            protected virtual void OnStart() {
            }

            internal void Stop() {
                // OnStop is called every time, even when the updater was already disabled.
                Volatile.Write(ref this.enabled, false);
                this.OnStop();
            }

            protected virtual void OnStop() {
            }

            protected void StopSession() {
                this.exceptionOccured = true;
            }

            protected void CancelSession() {
                this.canceled = true;
            }
        }

        /// <summary>
        /// Runs a polling loop: download an increment, copy it to memory, apply it, then wait for a
        /// delay derived from how long the download took.
        /// </summary>
        private abstract class StreamRealTimeUpdaterBase : UpdateRealTimeDataTask {
            private OpInfo bgInfo;

            protected abstract Task<System.IO.Stream> DownloadIncrementalData(IProfilerRealTimeServiceClient service);

            protected abstract Task ApplyIncrementalData(System.IO.Stream data);

            internal StreamRealTimeUpdaterBase(NNS session)
                : base(session) {
            }

            /// <summary>
            /// The bounds used by MinMaxUpdateDelay.
            /// </summary>
            private static readonly TimeSpan maxTimeBetweenUpdates = TimeSpan.FromSeconds(5);
            private static readonly TimeSpan minTimeBetweenUpdates = TimeSpan.FromSeconds(1);

            protected override void OnStart() {
                base.OnStart();
                // The loop runs on the thread pool, so Start returns without waiting for the first
                // download.
                Task.Run(this.StartUpdateTask);
            }

            protected override void OnStop() {
                base.OnStop();

                // Cancelling bgInfo interrupts a pending copy or delay. The loop then finds
                // Running false and ends.
                this.bgInfo?.Cancel();
                this.bgInfo = null;
            }

            protected async void StartUpdateRealTimeData() {
                var opInfo = new OpInfo();
                this.bgInfo = opInfo;

                try {
                    while(this.Running) {
                        // stopHandled is read before the download. If the stop had already been
                        // claimed, this round's increment is the last one applied, and the updater
                        // cancels itself right after applying it.
                        bool stopHandled = this.session.stopHandled;
                        Stream downloadedData = null;
                        TimeSpan timeBetweenUpdates;
                        try {
                            var service = await this.session.GetRealTimeServiceAsync(opInfo.Token);
                            var updateStart = DateTime.UtcNow;

                            using(var remoteData = await this.DownloadIncrementalData(service)) {
                                downloadedData = new MemoryStream();
                                await StreamHelper.CopyToAsync(remoteData, downloadedData, opInfo.Token);
                                // The measured download time sets the next delay.
                                timeBetweenUpdates = DateTime.UtcNow - updateStart;
                            }
                        } catch(Exception ex) {
                            Log.Error("Failed to download real-time stream.", ex);
                            downloadedData = null;
                            // After a failed download the next delay is 1 s, and the loop tries
                            // again while it is still Running.
                            timeBetweenUpdates = TimeSpan.FromSeconds(1);
                        }

                        // Data is applied only if something arrived and the updater is still
                        // enabled. Otherwise the buffer is disposed.
                        if(downloadedData != null && downloadedData.Length > 0 && this.Enabled) {
                            downloadedData.Seek(0, SeekOrigin.Begin);
                            await this.ApplyIncrementalData(downloadedData);
                            if(stopHandled) {
                                this.CancelSession();
                                return;
                            }
                        } else {
                            downloadedData?.Dispose();
                        }

                        // Example: a 300 ms download gives a 1 s delay, a 3 s download gives 3 s,
                        // and an 8 s download gives 5 s.
                        var clampedDelay = this.MinMaxUpdateDelay(timeBetweenUpdates);
                        if(this.Enabled) {
                            await Task.Delay(clampedDelay, opInfo.CancellationToken);
                        }
                    }
                } catch(OperationCanceledException) {
                } catch (Exception ex) {
                    Log.Error("Error in UpdateRealTimeData.", ex);
                }
            }

            private TimeSpan MinMaxUpdateDelay(TimeSpan delay) {
                var delayTicks = delay.Ticks;
                var maxDelayTicks = maxTimeBetweenUpdates.Ticks;
                // Clamps the delay to between 1 s and 5 s, working in ticks.
                var clampedDelay = new TimeSpan(Math.Max(minTimeBetweenUpdates.Ticks, Math.Min(maxDelayTicks, delayTicks)));

                return clampedDelay;
            }

            private void StartUpdateTask() {
                this.StartUpdateRealTimeData();
            }
        }

        /// <summary>
        /// Sends the collected type and resource names to the agent whenever the local selection
        /// changes.
        /// </summary>
        private class EntryRealTimeUpdater : UpdateRealTimeDataTask {
            private readonly SessionRealTimeData data;
            private bool workerRunning;
            private CancellationTokenSource entryCancel;
            private bool pending;

            internal EntryRealTimeUpdater(NNS session)
                : base(session) {
                // Needs session-level real-time data, so the constructor throws when there is
                // none.
                this.data = session.RealTimeData;
                if(this.data == null)
                    throw new InvalidOperationException("RealTimeUpdater should only be created when real-time data is collected.");
            }

            private void data_CollectedEntriesChanged(object sender, EventArgs e) {
                this.UpdateCollectedEntries();
            }

            private async void UpdateCollectedEntries() {
                // Changes are merged: while a request is in flight, further changes only set
                // pending, and when it ends one more request sends the current lists. Example:
                // three changes during one request lead to exactly one follow-up request.
                if(this.workerRunning) {
                    this.pending = true;
                    return;
                }
                this.workerRunning = true;

                this.entryCancel = new CancellationTokenSource();

                try {
                    string[] collectedTypes;
                    string[] collectedResources;
                    // The lists are copied under the read lock, so the remote call works on fixed
                    // arrays.
                    using(this.session.EnterRead()) {
                        collectedTypes = this.data.CollectedTypes.ToArray();
                        collectedResources = this.data.CollectedResources.ToArray();
                    }
                    // The session's connector field is used directly, not GetSessionServiceAsync.
                    var client = await this.session.connector.GetSessionServiceAsync(this.entryCancel.Token);
                    var asyncResult = client.BeginSetSessionCollectedRealTimeEntries(this.session.Id, collectedTypes, collectedResources, null, null);
                    await Task.Factory.FromAsync(asyncResult, client.EndSetCollectedRealTimeEntries);

                } catch (OperationCanceledException) {
                } catch(Exception) {
                    // Errors other than cancellation are logged without the exception object and
                    // are not rethrown.
                    Log.Error("Error int UpdateCollectedEntries. ");
                } finally {
                    this.workerRunning = false;
                }

                if(this.pending) {
                    // Reset variables.
                    this.entryCancel = null;
                    this.pending = false;
                    // Restart update
                    this.UpdateCollectedEntries();
                }
            }

            /// <summary>
            /// Subscribes first and then sends the current lists right away.
            /// </summary>
            protected override void OnStart() {
                base.OnStart();

                this.data.CollectedEntriesChanged += this.data_CollectedEntriesChanged;
                this.UpdateCollectedEntries();
            }

            protected override void OnStop() {
                this.data.CollectedEntriesChanged -= this.data_CollectedEntriesChanged;

                base.OnStop();
            }
        }

        /// <summary>
        /// Polls the incremental real-time data of one process.
        /// </summary>
        private class ProcessRealTimeUpdater : StreamRealTimeUpdaterBase {
            private readonly SessionProcessId processId;
            private readonly ProfiledProcess process;
            private readonly ProcessRealTimeData data;

            internal ProcessRealTimeUpdater(NNS session, SessionProcessId processId)
                : base(session) {
                this.processId = processId;
                // The process must exist and already have real-time data, or construction throws.
                // UpdateRealTimeData checks both conditions before creating one.
                this.process = session.GetProcess(processId);
                if(this.process == null)
                    throw new ArgumentException("Invalid process id.", "processId");
                this.data = this.process.RealTimeData;
                if(this.data == null)
                    throw new InvalidOperationException("RealTimeUpdater should only be created when real-time data is collected.");
            }

            protected override void OnStart() {
                base.OnStart();
            }

            protected override void OnStop() {
                base.OnStop();
            }

            protected override Task<Stream> DownloadIncrementalData(IProfilerRealTimeServiceClient service) {

                var collectedTypes = new List<uint>();
                var collectedTypesMask = new List<int>();

                var collectedResources = new List<uint>();
                var collectedResourcesMask = new List<int>();

                int entryTimesCount;
                int commentCount;

                // All counts are read under one read lock, so the request describes one consistent
                // local state. The lists are parallel: entry i of collectedTypesMask is the report
                // count for collectedTypes[i], and the resource lists pair up the same way.
                using(this.data.EnterRead()) {
                    entryTimesCount = this.data.ReportTimes.TotalCount;

                    foreach(ManagedType type in this.data.GetCollectedTypes()) {
                        collectedTypes.Add(type.Id.ToUInt32());
                        collectedTypesMask.Add(this.data.GetTypeReportCount(type));
                    }

                    foreach(UnmanagedResource resource in this.data.GetCollectedResources()) {
                        collectedResources.Add(resource.ResourceId);
                        collectedResourcesMask.Add(this.data.GetResourceReportCount(resource));
                    }

                    commentCount = this.data.Comments.Count;
                }

                Func<IAsyncResult, Stream> endMethod = service.EndGetIncrementalRealTimeData;
                // The request carries these local counts together with the session and process
                // ids.
                return Task.Factory.FromAsync(
                    service.BeginGetIncrementalRealTimeData(this.session.Id, this.processId, entryTimesCount, commentCount, collectedTypes.ToArray(), collectedTypesMask.ToArray(), collectedResources.ToArray(), collectedResourcesMask.ToArray(), null, null),
                    endMethod);
            }

            protected override Task ApplyIncrementalData(Stream stream) {
                var completion = new TaskCompletionSource<object>();
                // ApplyData runs on the session's EventInvoker synchronization context. The
                // returned task completes only after it has run, so the loop never starts the next
                // round before this increment is applied.
                this.session.EventInvoker.SyncContext.BeginInvokeAlways(() => {
                    this.ApplyData(stream);
                    completion.SetResult(null);
                });
                return completion.Task;
            }

            private void ApplyData(Stream stream) {
                // When IsClosed is set or the process no longer has real-time data, the stream is
                // disposed without being read. A read error stops this updater permanently through
                // StopSession.
                if(!this.session.IsClosed && this.process.RealTimeData != null) {
                    using(var reader = new BufferReader(stream, true)) {
                        try {
                            var readResult = this.data.ReadIncrement(reader);
                            // Only what ReadIncrement reports as new is passed to NotifyIncrement.
                            this.data.NotifyIncrement(readResult.NewReports, readResult.NewComments, readResult.NewEntries);
                        } catch(Exception ex) {
                            Log.Error("Failed to read incremental real-time data.", ex);
                            this.StopSession();
                        }
                    }
                } else {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Polls the performance counter data of the whole session rather than of one process.
        /// </summary>
        private class PerfCounterRealtimeUpdater : StreamRealTimeUpdaterBase {
            private readonly PerfCountersRealTimeData data;
            private bool updateRunning;

            internal PerfCounterRealtimeUpdater(NNS session)
                : base(session) {
                this.data = session.RealTimeData.PerfCountersRealTimeData;
                if(this.data == null)
                    throw new InvalidOperationException("RealTimeUpdater should only be created when real-time data is collected.");
            }

            protected override Task<Stream> DownloadIncrementalData(IProfilerRealTimeServiceClient service) {
                // updateRunning is true from the request until the apply callback has finished on
                // the synchronization context.
                this.updateRunning = true;
                var collectedCounters = new List<int>();
                var collectedCountersMask = new List<int>();

                int entryTimesCount;
                using(this.data.EnterRead()) {
                    entryTimesCount = this.data.ReportTimes.TotalCount;

                    // The counter ids and their report counts are parallel lists, built under the
                    // read lock.
                    foreach(CollectedCounterBufferInfo cpc in this.data.GetCollectedCounterBuffers()) {
                        collectedCounters.Add(cpc.BufferId.ToValue());
                        collectedCountersMask.Add(cpc.ReportCount);
                    }
                }

                Func<IAsyncResult, Stream> endMethod = service.EndGetIncrementalPerfCountersData;
                return Task.Factory.FromAsync(
                    service.BeginGetIncrementalPerfCountersData(this.session.Id, entryTimesCount, collectedCounters.ToArray(), collectedCountersMask.ToArray(), null, null),
                    endMethod);
            }

            protected override Task ApplyIncrementalData(Stream stream) {
                var completion = new TaskCompletionSource<object>();
                this.session.EventInvoker.SyncContext.BeginInvokeAlways(() => {
                    this.ApplyData(stream);
                    this.updateRunning = false;
                    completion.SetResult(null);
                });
                return completion.Task;
            }

            private void ApplyData(Stream stream) {
                // The increment is applied only if this updater's data object is still the
                // session's current one. The casts to object force a reference comparison, and a
                // replaced data object causes the stream to be disposed unread.
                if(!this.session.IsClosed && (object)this.session.RealTimeData.PerfCountersRealTimeData == (object)this.data) {
                    using(var reader = new BufferReader(stream, true)) {
                        try {
                            this.data.ReadIncrementalData(reader);
                            this.data.OnRealTimeDataUpdated();
                        } catch(Exception ex) {
                            Log.Error("Failed to read incremental real-time data.", ex);
                            this.StopSession();
                        }
                    }
                } else {
                    stream.Dispose();
                }
            }
        }

        #endregion
    }
}
