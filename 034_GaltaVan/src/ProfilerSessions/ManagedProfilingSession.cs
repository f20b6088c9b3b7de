/*
 * Runs a local profiling session for managed processes. It launches or attaches target processes
 * through launchers, accepts their connections over a connector pipe, decides which ones to
 * profile, and keeps each accepted process as a ProcessSession in activeSessions, keyed by its
 * session process id. Public async entry points hold the modify lock and run the blocking work on
 * a thread-pool task inside an OperationTracker scope. Every session state change goes through
 * SetState, which pulses SyncRoot so the start wait can wake, and which re-arms the auto-collect
 * timer and the profiling indicator. Snapshots started by timers, triggers or leaks are queued as
 * background operations through QueueSnapshotOperation.
 */
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ProfilerSessions
{
    internal partial class ManagedProfilingSession : ActiveSession
    {
        /// <summary>
        /// Runs once, when the type is first used. It creates the shared operation ids and the
        /// logger and registers the per-operation weight table with OpInfo, so that the named
        /// operations are weighted when progress is reported. The logger is obtained for
        /// ActiveSession, so messages from this class appear under the base type's logger.
        /// </summary>
        static ManagedProfilingSession()
        {
            operationId1 = new OpId();
            Log = LoggerManager.GetLogger(typeof(ActiveSession));
            operationId2 = new OpId();
            progressSteps1 = new int[] { 39, 58, 61, 100 };
            progressSteps2 = new int[] { 40, 60, 0, 100 };
            operationId3 = new OpId();
            operationId4 = new OpId();
            operationId5 = new OpId();
            operationId6 = new OpId();
            operationId7 = new OpId();
            operationWeights = new OperationWeight[] {
                new OperationWeight(new OpId("csDbgOpenDumpFile"), 0.064),
                new OperationWeight(new OpId("csDbgTraverseHeap"), 4.5e-09),
                new OperationWeight(new OpId("csDbgLocateInstances"), 4.7e-10),
                new OperationWeight(new OpId("csDbgRetrieveHeapMemoryInfo"), 5.2e-11),
                new OperationWeight(new OpId("csDbgRetrieveModules"), 5.2e-10),
                new OperationWeight(new OpId("csDbgRetrieveTypeInfo"), 1.9e-09),
                new OperationWeight(new OpId("csDbgReportingInstanceTypes"), 8.1e-10),
                new OperationWeight(new OpId("csDbgReportingInstances"), -4.3),
                new OperationWeight(new OpId("csDbgEvaluteStaticFields"), 1.8e-09),
                new OperationWeight(new OpId("csDbgRetrieveNativeMemoryInfo"), 2.2e-10),
                new OperationWeight(new OpId("ReadSnapshotData"), -3.5),
                new OperationWeight(new OpId("InvestigatingReachableInstances"), 3.8e-10),
                new OperationWeight(new OpId("SavingTemporarySnapshotData"), 5.7e-10),
                new OperationWeight(new OpId("FinalizingSnapshotCollection"), 1.8e-09),
                new OperationWeight(new OpId("csPerformFirstGC"), 0.73),
                new OperationWeight(new OpId("csWaitForFinalizers"), 0.7),
                new OperationWeight(new OpId("csReportCallStacks"), 0.99),
                new OperationWeight(new OpId("csPerformSnapshotGC"), 0.48),
                new OperationWeight(new OpId("csReportingInstances"), 1.9),
                new OperationWeight(new OpId("csReportGCHandles"), 0.01),
                new OperationWeight(new OpId("resRetrieveStaticFields"), 0.53),
                new OperationWeight(new OpId("resEvaluateStaticFields"), 0.09),
                new OperationWeight(new OpId("csReportTypeCallStacks"), 0.32),
                new OperationWeight(new OpId("csHeapUtilization"), 0.081),
                new OperationWeight(new OpId("csMemoryRegions"), 3.0),
                new OperationWeight(new OpId("csReportingUnmanagedInstances"), 0.62),
                new OperationWeight(new OpId("csReportResourceCallStacks"), 0.32)
            };
            OpInfo.RegisterOperationWeights(operationWeights);
        }

        /// <summary>
        /// Holds the modify lock for the whole start, including the awaited task, so other
        /// modifying calls wait until the start has finished or failed. BeginOperation on the
        /// caller's side and EnterOperation on the worker thread bracket the work for
        /// OperationTracker. If the token is already cancelled when Task.Run is called, the task
        /// completes as cancelled and StartAndWait never runs.
        /// </summary>
        public override async Task StartAsync(TimeSpan timeout, OpInfoToken token)
        {
            using (EnterModifyLock()) {
                // The progress type is unknown because the length of the wait depends on when the
                // profiled processes connect.
                token.Start("Starting session", ProgressType.Unknown, false);
                var operations = OperationTracker;
                using (operations.BeginOperation()) {
                    await Task.Run(() => {
                        using (operations.EnterOperation()) {
                            // Blocks the worker thread until the session is running, the timeout
                            // elapses or the token is cancelled; on any failure it quick-stops
                            // before rethrowing.
                            StartAndWait(timeout, token);
                        }
                    }, token.CancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }

        /// <summary>
        /// Before stopping, Cancel calls PrepareStop on each process session and links the token's
        /// cancellation to each session's CancelPending, so cancelling the stop reaches work that
        /// is pending inside the sessions. The stop is recorded with the Normal reason.
        /// </summary>
        public override async Task StopAsync(OpInfoToken token)
        {
            using (ModifyLock.Enter()) {
                token.Start("Stopping session", ProgressType.Unknown, false);
                var cancels = Cancel(token);
                var operations = OperationTracker;
                using (operations.BeginOperation()) {
                    await Task.Run(() => {
                        using (operations.EnterOperation()) {
                            StopRelease(true, ProfilerStopReason.Normal, null, token);
                        }
                    }, token.CancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                // Disposing the registrations here means that cancelling the token after the stop
                // no longer calls CancelPending on the sessions.
                CancelCancels(cancels);
            }
        }

        /// <summary>
        /// Calls PrepareStop on every active process session. When the token can be cancelled, it
        /// also registers that session's CancelPending with it. The caller owns the returned
        /// registrations and must dispose them through CancelCancels. With CancellationToken.None
        /// the list stays empty.
        /// </summary>
        private List<CancellationTokenRegistration> Cancel(OpInfoToken token)
        {
            List<CancellationTokenRegistration> cancelTuples = new List<CancellationTokenRegistration>();
            foreach (ProcessSession session in activeSessions) {
                session.PrepareStop();
                // A None token can never be cancelled, so registering a callback on it would serve
                // no purpose.
                if (token.CancellationToken != CancellationToken.None) {
                    CancellationTokenRegistration cancelable = token.CancellationToken.Register(session.CancelPending);
                    cancelTuples.Add(cancelable);
                }
            }

            return cancelTuples;
        }

        private static void CancelCancels(List<CancellationTokenRegistration> cancels)
        {
            foreach (CancellationTokenRegistration cancelable in cancels) {
                cancelable.Dispose();
            }
        }

        /// <summary>
        /// The token is started before the modify lock is taken, so progress shows while the call
        /// waits for the lock. Returns the snapshot id that CollectSnapshotRelease produces on the
        /// worker thread. The same Cancel step as in StopAsync runs here, so each session's
        /// PrepareStop is called and cancelling the token reaches CancelPending during the
        /// collection.
        /// </summary>
        public override async Task<int> CollectSnapshotAsync(string name,
            ICollection<ProfiledProcess> processes, SnapshotCollection gcType,
            OpInfoToken token)
        {
            token.Start("Collecting snapshot", true);
            using (EnterModifyLock()) {
                // A null or empty process list means that all profiled processes are collected.
                if (processes == null || processes.Count == 0) {
                    processes = GetProfiledProcesses();
                }

                List<CancellationTokenRegistration> cancels = Cancel(token);
                var operations = OperationTracker;
                int snapshotId;
                using (operations.BeginOperation()) {
                    snapshotId = await Task.Run(() => {
                        using (operations.EnterOperation()) {
                            return CollectSnapshotRelease(name, gcType, processes, token);
                        }
                    }, token.CancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                CancelCancels(cancels);
                return snapshotId;
            }
        }

        /// <summary>
        /// The modify lock covers only the process list copy and the scheduling of the task. The
        /// task is returned without being awaited, so the lock is released as soon as this method
        /// returns and the collection itself runs outside it. The true argument lets
        /// CollectPeakSnapshots choose a primary process for the peak comparison.
        /// </summary>
        public override Task CollectPendingPeakSnapshotAsync(OpInfoToken token)
        {
            using (EnterModifyLock()) {
                token.Start("Collecting peak snapshot", ProgressType.Unknown, false);
                ProfiledProcess[] processes = GetProfiledProcesses();
                return Task.Run(() => CollectPeakSnapshots(true, processes, token));
            }
        }

        /// <summary>
        /// Each job is bound to this session's Comparison, which it updates when it runs.
        /// </summary>
        private PeakSnapshotJob CreatePeakSnapshotJob()
        {
            return new PeakSnapshotJob(Comparison);
        }

        /// <summary>
        /// A null job is ignored, so callers need not check for it.
        /// </summary>
        private void RunPeakSnapshotJob(PeakSnapshotJob job, OpInfoToken token)
        {
            if (job != null) {
                job.Run(token);
            }
        }

        /// <summary>
        /// A null job yields an already completed task with a false result, so callers can always
        /// await the return value.
        /// </summary>
        private Task RunPeakSnapshotJobAsync(PeakSnapshotJob job, OpInfoToken token)
        {
            if (job != null) {
                return job.RunAsync(token);
            }
            return Task.FromResult<bool>(false);
        }

        /// <summary>
        /// The debug library path is rebuilt only when a different settings object is assigned.
        /// Assigning the same instance again, even after changing its members, leaves the path as
        /// it is.
        /// </summary>
        public override DataAccessLibrarySettings DataAccessLibrarySettings
        {
            get { return dataAccessLibrarySettings; }
            set
            {
                if (!ReferenceEquals(dataAccessLibrarySettings, value)) {
                    dataAccessLibrarySettings = value;
                    UpdateDebugLibraryPath();
                }
            }
        }

        /// <summary>
        /// debugSnapshots maps a snapshot id to a flag. An id that is not present leaves
        /// hasSnapshot at its default of false.
        /// </summary>
        public override bool HasDebugSnapshot(int snapshotId)
        {
            bool hasSnapshot;
            using (EnterRead()) {
                debugSnapshots.TryGetValue(snapshotId, out hasSnapshot);
            }
            return hasSnapshot;
        }

        public override bool IsRemote
        {
            get { return false; }
        }

        /// <summary>
        /// Logs each connected process only once: the message depends on connectedProcesses.Add
        /// reporting that the process was newly added. When no ConnectionLogger is set, nothing is
        /// recorded, so a logger assigned later logs every process that is already connected.
        /// </summary>
        internal override void OnProcessesChanged()
        {
            base.OnProcessesChanged();
            ILogger logger = ConnectionLogger;
            if (logger != null) {
                lock (connectedProcesses) {
                    foreach (ProfiledProcess process in GetProfiledProcesses()) {
                        if (connectedProcesses.Add(process)) {
                            logger.Info(string.Format(CultureInfo.InvariantCulture, "Process '{0}' connected.", process.Header.ProcessName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no process session exists for the id; the lookup is done under the
        /// read lock.
        /// </summary>
        public override ProcessInfo GetProcessInfo(SessionProcessId sessionProcessId)
        {
            ProcessInfo processInfo;
            using (EnterRead()) {
                ProcessSession session = FindProcessData(sessionProcessId);
                processInfo = session != null ? session.ProcessInfo : null;
            }
            return processInfo;
        }

        public override ActiveSessionState State
        {
            get { return state; }
        }

        public override string StopMessage
        {
            get { return stopMessage; }
        }

        public override ProfilerStopReason StopReason
        {
            get { return stopReason; }
        }

        internal string DebugLibraryPath
        {
            get { return debugLibraryPath; }
        }

        /// <summary>
        /// Returns an empty string when no data access settings are assigned; otherwise the
        /// configured SOS file.
        /// </summary>
        internal string SosFilePath
        {
            get
            {
                if (dataAccessLibrarySettings == null) {
                    return string.Empty;
                }
                return dataAccessLibrarySettings.SosFile;
            }
        }

        /// <summary>
        /// The debug snapshot entry is removed only while the session is Running; in any other
        /// state it stays in debugSnapshots.
        /// </summary>
        public override void InvalidateDebugSnapshot(int snapshotId)
        {
            using (EnterWrite()) {
                if (State == ActiveSessionState.Running) {
                    debugSnapshots.Remove(snapshotId);
                }
            }
        }

        /// <summary>
        /// Takes the modify lock and delegates to QuickStopCore. StartAndWait's failure path calls
        /// QuickStopCore directly instead.
        /// </summary>
        public override void QuickStop()
        {
            using (EnterModifyLock()) {
                QuickStopCore();
            }
        }

        /// <summary>
        /// Copies the sessions under the read lock and calls PrepareStop on the copies outside it,
        /// so session code never runs while the lock is held. StopRelease then runs with the Quick
        /// reason and OpInfoToken.Empty, which gives the stop no progress reporting and no
        /// cancellation.
        /// </summary>
        private void QuickStopCore()
        {
            using (Logger.LogScope(Log, "QuickStop")) {
                ProcessSession[] sessions;
                using (EnterRead()) {
                    sessions = activeSessions.ToArray();
                }
                foreach (ProcessSession session in sessions) {
                    session.PrepareStop();
                }
                StopRelease(true, ProfilerStopReason.Quick, null, OpInfoToken.Empty);
            }
        }

        /// <summary>
        /// Works in two phases. The write lock covers the reset of each process's peak snapshot;
        /// the per-session peak leak reset then runs on a copy taken under the read lock, outside
        /// any lock.
        /// </summary>
        public override void ResetPeakSnapshot()
        {
            using (EnterWrite()) {
                foreach (ProfiledProcess process in GetProfiledProcesses()) {
                    process.ResetPeakSnapshot(null);
                }
            }

            ProcessSession[] sessions;
            using (EnterRead()) {
                sessions = activeSessions.ToArray();
            }
            foreach (ProcessSession session in sessions) {
                session.ResetPeakLeaks();
            }
        }

        /// <summary>
        /// Throws when the process has no session. HandleLeakInternal calls this as its last step,
        /// after the leak actions have run.
        /// </summary>
        public override void ResumeMemoryLeaksReports(ProfiledProcess process)
        {
            ProcessSession session = FindProcessData(process);
            if (session == null) {
                throw new InvalidOperationException(
                    "Cannot resume memory leaks report when leaks have not been reported.");
            }

            session.ResumeLeakReports();
        }

        /// <summary>
        /// Stores the reason and maps it to a user-facing message. For Unexpected, additionalInfo
        /// is placed inside the message. StartFailed and AttachFailed leave stopMessage as it was,
        /// so any earlier message, or null, remains.
        /// </summary>
        private void SetStopState(ProfilerStopReason reason, string additionalInfo)
        {
            stopReason = reason;
            switch (reason) {
                case ProfilerStopReason.ApplicationTerminated:
                    stopMessage = "The profiled process has been terminated.";
                    break;
                case ProfilerStopReason.ConnectionLost:
                    stopMessage =
                        "The connection to the profiled process was lost and profiling ended.";
                    break;
                case ProfilerStopReason.StartCanceled:
                    stopMessage = "Startup of the profiler was cancelled.";
                    break;
                case ProfilerStopReason.OutOfMemory:
                    stopMessage =
                        "Profiling session stopped due to an out-of-memory condition.";
                    break;
                case ProfilerStopReason.Unexpected:
                    stopMessage =
                        string.Format(
                            "The profiling session was stopped unexpectedly, with the error: \"{0}\".",
                            additionalInfo);
                    break;
                case ProfilerStopReason.Auto:
                    stopMessage = "The profiling session was automatically stopped.";
                    break;
                case ProfilerStopReason.StartFailed:
                    break;
                case ProfilerStopReason.AttachFailed:
                    break;
                case ProfilerStopReason.Normal:
                    stopMessage = "The profiling session was stopped by the user.";
                    break;
            }
        }

        /// <summary>
        /// Interlocked.Increment returns the counter's value after the increment, so concurrent
        /// callers each receive a distinct number.
        /// </summary>
        internal int NextProcessId()
        {
            return Interlocked.Increment(ref processIdCounter);
        }

        /// <summary>
        /// False for a null process, for a process without a session, and for a session that is not
        /// in the Running state.
        /// </summary>
        private bool IsProcessRunning(ProfiledProcess process)
        {
            if (process != null) {
                ProcessSession session = FindProcessData(process);
                return session != null && session.State == ActiveSessionState.Running;
            }
            return false;
        }

        /// <summary>
        /// activeSessions is indexed by the numeric value of the process id; ConnectProcess stores
        /// each session under that same SessionProcessId value.
        /// </summary>
        private ProcessSession FindProcessData(ProfiledProcess process)
        {
            return activeSessions[process.Id.ToValue()];
        }

        private ProcessSession FindProcessData(SessionProcessId sesProcessId)
        {
            return activeSessions[sesProcessId.ToValue()];
        }

        /// <summary>
        /// Tries to find a data access library in a fixed order. A specified file is tried once,
        /// guarded by specifiedFileApplied, and succeeds if it produces a non-empty debug library
        /// path. Otherwise the RuntimeVersionMismatch event is raised so a handler can supply new
        /// settings. Those settings are assigned through the property setter, which rebuilds the
        /// path. Returns false when no handler supplies settings; canRetry is passed on to the
        /// handlers.
        /// </summary>
        internal bool ResolveDataAccessLibrary(string libraryName, bool canRetry)
        {
            if (!string.IsNullOrEmpty(libraryName)) {
                // An empty name keeps the name from an earlier call. UpdateDebugLibraryPath uses
                // this name for the copied library file when it is set.
                dataAccessLibraryName = libraryName;
            }

            if (dataAccessLibrarySettings != null
                && dataAccessLibrarySettings.Location == DataAccessLibraryLocation.SpecifiedFile
                && !specifiedFileApplied) {
                specifiedFileApplied = true;
                UpdateDebugLibraryPath();
                if (!string.IsNullOrEmpty(DebugLibraryPath)) {
                    return true;
                }
            }

            // This point is reached when no specified file applies, when it was already tried, or
            // when copying it produced no path.
            RuntimeVersionMismatchEventArgs e = new RuntimeVersionMismatchEventArgs(MemoryDumpInfo,
                                                         dataAccessLibraryName,
                                                         canRetry);

            OnRuntimeVersionMismatch(e);

            if (e.Settings != null) {
                DataAccessLibrarySettings = e.Settings;
                return true;
            }

            return false;
        }

        internal void RaiseEvaluationError()
        {
            OnEvaluationErrorOccured(EventArgs.Empty);
        }

        /// <summary>
        /// The triggered-snapshot limit is checked twice: once before queueing, so no work is
        /// queued when the limit has been reached, and again inside the queued operation, because
        /// other collections may have raised the counter in the meantime. EndCollectInstances is
        /// called on both paths, either in the queued operation's finally block or directly when
        /// the limit has been reached.
        /// </summary>
        internal void CollectTriggeredSnapshot(ProcessSession activeSession,
                                             string name)
        {
            if (AutomaticSnapshotCounter < Settings.MaxTriggeredSnapShots) {
                QueueSnapshotOperation("Collecting snapshot", token => {
                    try {
                        try {
                            if (AutomaticSnapshotCounter < Settings.MaxTriggeredSnapShots) {
                                AutomaticSnapshotCounter++;
                                CollectSnapshotRelease(name, SnapshotCollection.FullGC,
                                                       new ProfiledProcess[] { activeSession.Process },
                                                       token);
                            }
                        } catch (Exception ex) {
                            // Failures are only logged, so a failed triggered snapshot does not
                            // end the background operation with an exception.
                            Log.Error("Exception when collecting triggered snapshot", ex);
                        }
                    } finally {
                        activeSession.EndCollectInstances();
                    }
                });
                return;
            }

            activeSession.EndCollectInstances();
        }

        /// <summary>
        /// Always records the leaks on the process first. With AskUser, the callbacks are notified
        /// asynchronously when they exist. With PerformActions, HandleLeakInternal runs as a
        /// background operation. Returns false on those two paths, where handling continues
        /// asynchronously, and true when there are no callbacks or for any other setting.
        /// </summary>
        internal bool HandleMemoryLeaks(ProfiledProcess process, MemoryLeak[] leaks)
        {
            process.AddMemoryLeaks(leaks);

            switch (Settings.MemLeakAction) {
                case MemoryLeakAction.AskUser:
                    if (SessionCallbacks != null) {
                        EventInvoker.BeginInvokeAlways(new Action(() => SessionCallbacks.MemoryLeaksDetected(process, leaks)));
                        return false;
                    }
                    return true;
                case MemoryLeakAction.PerformActions:
                    AsyncOpMethodInvoker leakInvoker = new AsyncOpMethodInvoker(operation => HandleLeakInternal(operation, process, leaks));
                    BackgroundProcess(leakInvoker);

                    return false;
                default:
                    return true;
            }
        }

        internal void RaiseModuleUnloaded()
        {
            OnModuleUnloaded(EventArgs.Empty);
        }

        /// <summary>
        /// Quick-stops a session that is still Running or Starting before tearing it down. The
        /// sessions are then detached under the write lock and disposed outside it, so Dispose
        /// never runs while the lock is held. Null entries are skipped, and a null activeSessions
        /// yields an empty array.
        /// </summary>
        internal override void DisposeProcesses()
        {
            bool needsStop = false;
            using (EnterRead()) {
                if (state == ActiveSessionState.Running || state == ActiveSessionState.Starting) {
                    needsStop = true;
                }
            }

            if (needsStop) {
                QuickStop();
            }

            ProcessSession[] sessions;
            using (EnterWrite()) {
                if (activeSessions != null) {
                    sessions = activeSessions.ToArray();
                    activeSessions.Clear();
                } else {
                    sessions = ArrayUtilities<ProcessSession>.Empty;
                }
            }

            foreach (ProcessSession item in sessions) {
                if (item != null) {
                    item.Dispose();
                }
            }

            base.DisposeProcesses();
        }

        /// <summary>
        /// Pushes the current peak tracking flag and threshold to every live session, then rebuilds
        /// the auto-collect timer in case its settings changed too.
        /// </summary>
        internal override void ApplyPeakMemorySettings()
        {
            base.ApplyPeakMemorySettings();

            using (EnterWrite()) {
                foreach (ProcessSession process in activeSessions) {
                    if (process != null) {
                        process.ResetMemThresholds(Settings.TrackPeakMemory, Settings.PeakMemoryTreshold);
                    }
                }
            }

            UpdateAutoCollectTimer();
        }

        internal void RaisePeakSnapshotChanged(PeakSnapshotInfo peakSnapshotInfo)
        {
            OnPeakSnapshotChanged(new PeakSnapshotEventArgs(peakSnapshotInfo));
        }

        /// <summary>
        /// Blocks the calling thread until the callback owner sets the event. WaitOne has no
        /// timeout here, so BackgroundWorkBegin must eventually signal it. Without callbacks, the
        /// method returns at once.
        /// </summary>
        internal override void OnBackgroundOperationStarted(AsyncOp asyncOp)
        {
            if (SessionCallbacks != null) {
                using (ManualResetEvent resetEvent = new ManualResetEvent(false)) {
                    SessionCallbacks.BackgroundWorkBegin(asyncOp, resetEvent);
                    resetEvent.WaitOne();
                }
            }
        }

        /// <summary>
        /// Null until StartAndWait has created the connector pipe.
        /// </summary>
        public override string ConnectorPipeName
        {
            get
            {
                if (connectorPipe == null) {
                    return null;
                }
                return connectorPipe.PipeName;
            }
        }

        /// <summary>
        /// The stop is queued as a background snapshot operation, so it never runs on the thread
        /// that reported the failure.
        /// </summary>
        internal void StopProcessSession(ProcessSession session, ProfilerStopReason reason,
                                  string additionalInfo)
        {
            QueueSnapshotOperation("Stopping session",
                      token => StopAfterFailed(session, reason, additionalInfo, token));
        }

        /// <summary>
        /// Returns the Cancel flag left by the SosHackFailed handlers; it stays false when no
        /// handler sets it.
        /// </summary>
        internal bool ConfirmSosHackFailure()
        {
            CancelEventArgs e = new CancelEventArgs();
            OnSosHackFailed(e);
            return e.Cancel;
        }

        /// <summary>
        /// Requires the Idle state. It moves the session to Starting, starts the connector pipe,
        /// prepares every launcher before launching any, and then waits on SyncRoot until some
        /// process reaches Running, the timeout passes or the token is cancelled. Any exception,
        /// including TimeoutException and the cancellation check, makes it quick-stop the session
        /// and rethrow.
        /// </summary>
        internal void StartAndWait(TimeSpan timeout, OpInfoToken token)
        {
            try {
                bool cancelled = false;
                if (state != ActiveSessionState.Idle) {
                    throw new InvalidOperationException("Session already started.");
                }

                bool waitForStart = true;
                SetState(ActiveSessionState.Starting);

                ProfileProcessStartInfo singleStartInfo = null;
                // Looks for exactly one start entry of the IISExpress or Silverlight kind. A
                // second such entry resets the choice to null and ends the search, so two or more
                // of them are handled like none.
                foreach (ProfileProcessStartInfo startInfo in StartProcesses) {
                    if (startInfo.ProfilingType == ProfilingType.IISExpress || startInfo.ProfilingType == ProfilingType.Silverlight) {
                        if (singleStartInfo == null) {
                            singleStartInfo = startInfo;
                        } else {
                            singleStartInfo = null;
                            break;
                        }
                    }
                }

                if (singleStartInfo != null) {
                    // A non-null singleProcessSyncRoot switches on single-process mode:
                    // ConnectProcess then waits for singleProcessId, and ShouldProfileProcess
                    // accepts only that id unless the edition is Enterprise.
                    singleProcessSyncRoot = new object();
                }

                // ConnectProcess becomes the pipe's connection handler, so connections can arrive
                // as soon as Start returns, even before any launcher has run.
                connectorPipe = new ConnectorPipe(new ConnectionHandler(ConnectProcess));
                connectorPipe.Start();

                List<ProcessLauncher> launchers = new List<ProcessLauncher>();
                // The single-process launcher goes first in the list, so the id published after
                // the first launch belongs to it.
                if (singleStartInfo != null) {
                    ProcessLauncher launcher = ProcessLauncher.Create(this, singleStartInfo, connectorPipe.PipeName);
                    launcher.Prepare(token);
                    launchers.Add(launcher);
                }

                foreach (ProfileProcessStartInfo startInfo in StartProcesses) {
                    if (!ReferenceEquals(startInfo, singleStartInfo)) {
                        ProcessLauncher launcher = ProcessLauncher.Create(this, startInfo, connectorPipe.PipeName);
                        launcher.Prepare(token);
                        launchers.Add(launcher);
                    }
                }

                bool singleProcessSignalled = false;
                foreach (ProcessLauncher launcher in launchers) {
                    ProcessInfo processInfo = null;
                    try {
                        // TestRunner targets end the start without waiting for a process to
                        // connect.
                        if (launcher.StartInfo.ProfilingType == ProfilingType.TestRunner) {
                            waitForStart = false;
                        }
                        processInfo = LaunchProcess(launcher, token);
                    } finally {
                        // Runs once, after the first launch whether it succeeded or not. The id is
                        // set to -1 on failure because ConnectProcess waits while singleProcessId
                        // is 0, and any non-zero value releases its waiters.
                        if (singleStartInfo != null && !singleProcessSignalled) {
                            singleProcessSignalled = true;
                            lock (singleProcessSyncRoot) {
                                singleProcessId = processInfo != null ? processInfo.Id : -1;
                                Monitor.PulseAll(singleProcessSyncRoot);
                            }
                        }
                    }
                }

                // The flag is set under SyncRoot and pulsed, so the wait loop below wakes and sees
                // it.
                token.RegisterCancellationCallback(() => {
                    lock (SyncRoot) {
                        cancelled = true;
                        Monitor.PulseAll(SyncRoot);
                    }
                });

                DateTime startTime = DateTime.UtcNow;
                // An infinite timeout of -1 ms, or one of int.MaxValue ms or more, counts as no
                // timeout; Monitor.Wait does not accept a TimeSpan above int.MaxValue
                // milliseconds. For example, with a 30 second timeout and 31 seconds already
                // spent, remaining is -1 second and TimeoutException is thrown.
                bool hasTimeout = timeout != TimeSpan.FromMilliseconds(-1) && timeout.TotalMilliseconds < int.MaxValue;
                bool waitMessageShown = false;
                ProcessEntry[] entries = GetProcessEntries();
                while (waitForStart) {
                    lock (SyncRoot) {
                        TimeSpan remaining = hasTimeout ? timeout - (DateTime.UtcNow - startTime) : TimeSpan.MaxValue;
                        // SetState pulses SyncRoot on every real change, so the loop ends when a
                        // process has moved the session out of Starting or when the session has
                        // been stopped.
                        if (state != ActiveSessionState.Starting || cancelled) {
                            break;
                        }

                        // The wait message is shown only once, even though the loop may wake
                        // several times.
                        if (!waitMessageShown) {
                            waitMessageShown = true;
                            string waitMessage = GetWaitMessage(entries);
                            if (!string.IsNullOrEmpty(waitMessage)) {
                                token.StartChildOp(waitMessage, true);
                            }
                        }

                        if (remaining < TimeSpan.Zero) {
                            throw new TimeoutException();
                        }

                        if (hasTimeout) {
                            Monitor.Wait(SyncRoot, remaining);
                        } else {
                            Monitor.Wait(SyncRoot);
                        }
                    }
                }

                // A cancellation that ended the loop is turned into an exception here, which the
                // catch block handles like any other failure.
                token.CheckCancelled();
            } catch {
                QuickStopCore();
                throw;
            }
        }

        /// <summary>
        /// Copies the entries under their lock so callers can iterate while launchers keep adding
        /// to the list.
        /// </summary>
        private ProcessEntry[] GetProcessEntries()
        {
            lock (processEntries) {
                return processEntries.ToArray();
            }
        }

        /// <summary>
        /// An IIS entry gets a longer message, because its worker process starts only when a page
        /// is requested.
        /// </summary>
        private static string GetWaitMessage(ProcessEntry[] entries)
        {
            foreach (ProcessEntry entry in entries) {
                if (entry.StartInfo != null && entry.StartInfo.ProfilingType == ProfilingType.IIS) {
                    return "Waiting for .NET runtime to be loaded.\nNOTE! You will have to request an ASP.NET page to start the ASP.NET process";
                }
            }
            return "Waiting for .NET runtime to be loaded.";
        }

        /// <summary>
        /// Adds the entry before launching and pulses processEntries on every state change, so
        /// ConnectProcess waits can wake. Application entries start as Starting, which makes
        /// ConnectProcess hold OnlyStarted connections until the launch result is known; other
        /// kinds are marked Started immediately. The entry ends as Started, with its ProcessInfo
        /// set, or as Failed, in which case the exception is rethrown.
        /// </summary>
        private ProcessInfo LaunchProcess(ProcessLauncher launcher, OpInfoToken token)
        {
            launcher.CustomStarter = CustomProcessStarter;
            ProcessEntry entry = new ProcessEntry(launcher.StartInfo, launcher);
            lock (processEntries) {
                if (launcher.StartInfo.ProfilingType == ProfilingType.Application) {
                    entry.State = ProcessState.Starting;
                } else {
                    entry.State = ProcessState.Started;
                }
                processEntries.Add(entry);
                Monitor.PulseAll(processEntries);
            }

            try {
                ProcessInfo processInfo = launcher.Start(ResourceTrackerEnabled, token);
                lock (processEntries) {
                    entry.ProcessInfo = processInfo;
                    entry.State = ProcessState.Started;
                    Monitor.PulseAll(processEntries);
                }
                return processInfo;
            } catch (Exception) {
                lock (processEntries) {
                    entry.State = ProcessState.Failed;
                    Monitor.PulseAll(processEntries);
                }
                throw;
            }
        }

        /// <summary>
        /// Raised from SetState while the write lock is held. The event fires first, then the
        /// auto-collect timer and the profiling indicator are updated for the new state.
        /// </summary>
        internal void OnStateChanged(ActiveSessionState newState)
        {
            OnSessionStateChanged(new SessionStateEventArgs(newState));
            UpdateAutoCollectTimer();
            UpdateProfilingIndicator();
        }

        /// <summary>
        /// Only the transition from Starting to Running is acted on, so the first process that
        /// reaches Running starts the session and later ones change nothing.
        /// </summary>
        internal void OnProcessStateChanged(ProcessSession session, ActiveSessionState processState)
        {
            if (processState == ActiveSessionState.Running && state == ActiveSessionState.Starting) {
                SetState(ActiveSessionState.Running);
            }
        }

        protected virtual void OnSessionStarted()
        {
        }

        protected virtual void OnSnapshotCollecting(OpInfoToken token)
        {
        }

        /// <summary>
        /// Applies two gates. The edition gate lets Enterprise accept any process; other editions
        /// accept only the single process id in single-process mode, or only the first process
        /// otherwise. The entry gate accepts the process if any start entry includes it. Each entry
        /// applies its AllowedProcesses rule, then its name filter, then the IIS app pool list. No
        /// entries means the process is rejected.
        /// </summary>
        private bool ShouldProfileProcess(ProcessInfo processInfo, ProcessEntry[] entries)
        {
            bool allowed = false;
            int processId = processInfo.Id;
            if (state == ActiveSessionState.Starting || state == ActiveSessionState.Running) {
                if (singleProcessSyncRoot != null) {
                    allowed = ProfilerSettings.Edition == ProfilerEdition.Enterprise || processId == singleProcessId;
                } else {
                    allowed = ProfilerSettings.Edition == ProfilerEdition.Enterprise || activeSessions.Count == 0;
                }
            }

            if (allowed) {
                string processName = processInfo.ProcessName;
                foreach (ProcessEntry entry in entries) {
                    bool include = true;
                    switch (entry.StartInfo.AllowedProcesses) {
                        case AllowedProcess.OnlyStarted:
                            // OnlyStarted matches only the process this entry launched, and only
                            // after its launch has finished. An AllowedProcesses value that is not
                            // handled here leaves include set to true.
                            include = entry.State == ProcessState.Started && processId != 0
                                      && entry.ProcessInfo != null && entry.ProcessInfo.Id == processId;
                            break;
                        case AllowedProcess.FirstManaged:
                            include = activeSessions.Count == 0;
                            break;
                        case AllowedProcess.All:
                            include = true;
                            break;
                    }

                    if (include) {
                        ProcessFilter filter = entry.StartInfo.ProcessFilter;
                        if (filter != null && filter.ProcessNames != null) {
                            // The filter starts from the opposite of its type and flips on a
                            // case-insensitive name match. For example, Exclude with the names
                            // app.exe and svc.exe keeps tool.exe but drops APP.EXE; Include with
                            // the same names keeps only those two. A filter without names does not
                            // filter at all.
                            include = filter.FilterType == ProcessFilterType.Exclude;
                            foreach (string filterName in filter.ProcessNames) {
                                if (string.Equals(processName, filterName, StringComparison.InvariantCultureIgnoreCase)) {
                                    include = filter.FilterType == ProcessFilterType.Include;
                                    break;
                                }
                            }
                        }
                    }

                    if (include && entry.StartInfo.ProfilingType == ProfilingType.IIS) {
                        string allowedAppPools = entry.StartInfo.AllowedAppPoolNames;
                        // The allowed pools form a semicolon-separated list compared without
                        // regard to case. For example, with PoolA;PoolB, a process in pool poola
                        // is kept. A process whose pool name cannot be found is rejected.
                        if (!string.IsNullOrEmpty(allowedAppPools)) {
                            include = false;
                            string[] appPoolNames = allowedAppPools.Split(new char[] { ';' });
                            string appPoolName = IisHelper.GetAppPoolName(processId);
                            if (!string.IsNullOrEmpty(appPoolName)) {
                                foreach (string allowedName in appPoolNames) {
                                    if (string.Equals(allowedName, appPoolName, StringComparison.InvariantCultureIgnoreCase)) {
                                        include = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (include) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Stops once auto-stop is on and the auto-collect count has reached the stop count. For
        /// example, with a stop count of 3, the check after the third auto-collected snapshot stops
        /// the session with the Auto reason. The token is reset first so the stop reports as a
        /// fresh operation.
        /// </summary>
        private bool TryAutoStop(OpInfoToken token)
        {
            if (Settings.AutoStopSession && autoCollectCount >= Settings.AutoCollectStopCount) {
                token.Reset();
                token.Start("Automatically stopping session", false);
                StopRelease(true, ProfilerStopReason.Auto, null, token);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called by the connector pipe for each connecting process. It waits for the launch
        /// results it needs, then decides under the write lock whether to profile the process.
        /// Returns the new ProcessSession, or null when the session is not starting or running or
        /// when the process is rejected. Rejected ProcessInfo objects are disposed; accepted ones
        /// are passed to the session.
        /// </summary>
        private ProcessSession ConnectProcess(ProcessStartRequest request, int processId)
        {
            ProcessSession session = null;
            if (singleProcessSyncRoot != null) {
                lock (singleProcessSyncRoot) {
                    // Waits until StartAndWait has published the single process id, or -1 after a
                    // failed launch.
                    while (singleProcessId == 0) {
                        Monitor.Wait(singleProcessSyncRoot);
                    }
                }
            }

            ProcessEntry[] entries;
            lock (processEntries) {
                entries = processEntries.ToArray();
                foreach (ProcessEntry entry in entries) {
                    if (entry.StartInfo.AllowedProcesses == AllowedProcess.OnlyStarted) {
                        // The entries array holds the same objects that LaunchProcess updates, so
                        // waiting on processEntries lets this loop see their state change from
                        // Starting.
                        while (entry.State == ProcessState.Starting) {
                            Monitor.Wait(processEntries);
                        }
                    }
                }
            }

            using (EnterWrite()) {
                if (state != ActiveSessionState.Running && state != ActiveSessionState.Starting) {
                    return null;
                }

                ProcessInfo processInfo = ProcessInfo.FromProcessId(processId);
                if (ShouldProfileProcess(processInfo, entries)) {
                    // Session process ids come from their own counter, separate from the one used
                    // by NextProcessId.
                    int id = Interlocked.Increment(ref sessionProcessIdCounter);
                    SessionProcessId sessionProcessId = new SessionProcessId(id);
                    bool isPrimaryProcess = processId == singleProcessId;
                    ProcessHeader header = null;
                    ProcessLauncher launcher = null;
                    foreach (ProcessEntry entry in entries) {
                        ProcessInfo launchedInfo = entry.Launcher.ProcessInfo;
                        ProfileProcessStartInfo startInfo = entry.StartInfo;
                        if (launchedInfo != null && launchedInfo.Id == processId) {
                            launcher = entry.Launcher;
                            // For attach without the profiling API and for dump import, the header
                            // is built from the start info's process id and name instead of
                            // querying the live process.
                            if (startInfo.ProfilingType == ProfilingType.Attach && startInfo.AttachType == AttachType.NoAPI
                                || startInfo.ProfilingType == ProfilingType.MemoryDumpImport) {
                                header = new ProcessHeader(sessionProcessId, entry.StartInfo.ProcessId, launchedInfo.Is64Bit, true, ".",
                                                           startInfo.ProcessName, startInfo.ProcessName, isPrimaryProcess);
                            }
                        }
                    }

                    if (header == null) {
                        header = new ProcessHeader(sessionProcessId, processInfo, isPrimaryProcess);
                    }

                    ProfiledProcess profiledProcess = new ProfiledProcess(this, header);
                    // The session is stored under its session process id value, which is the key
                    // FindProcessData uses.
                    session = new ProcessSession(profiledProcess, processInfo, launcher, request);
                    session.SetInstanceDataCollectionRules(InstanceDataCollectionRules);
                    activeSessions[sessionProcessId.ToValue()] = session;
                } else {
                    processInfo.Dispose();
                }
            }

            return session;
        }

        /// <summary>
        /// Does nothing unless some session that tracks peaks has an uncollected peak, and in that
        /// case no notifications are raised. When collectPrimary is set, the primary is the
        /// Comparison's primary process if it is in the list and has an uncollected peak, otherwise
        /// the first listed process that has one. Other processes are collected first and the
        /// primary last, so the comparison reflects the primary's peak. The finally block raises
        /// the notifications once collection has begun, even if it fails.
        /// </summary>
        internal void CollectPeakSnapshots(bool collectPrimary, ICollection<ProfiledProcess> processes, OpInfoToken token)
        {
            bool collecting = false;
            try {
                bool hasPendingPeak = false;
                foreach (ProfiledProcess process in processes) {
                    ProcessSession session = FindProcessData(process);
                    if (session.TracksPeakSnapshot && process.PeakSnapshot != null && !process.IsPeakSnapshotCollected) {
                        hasPendingPeak = true;
                    }
                }

                ProfiledProcess primaryProcess = null;
                if (collectPrimary) {
                    ProfiledProcess candidate = Comparison.PrimaryProcess;
                    if (processes.Contains(candidate) && candidate.PeakSnapshot != null && !candidate.IsPeakSnapshotCollected) {
                        primaryProcess = Comparison.PrimaryProcess;
                    } else {
                        foreach (ProfiledProcess process in processes) {
                            if (process.PeakSnapshot != null && !process.IsPeakSnapshotCollected) {
                                primaryProcess = process;
                                break;
                            }
                        }
                    }
                }

                if (!hasPendingPeak) {
                    return;
                }

                collecting = true;
                ApplyInstanceDataCollectionRules();
                OnSessionStarted();

                PeakSnapshotJob job = CreatePeakSnapshotJob();
                foreach (ProfiledProcess process in processes) {
                    if (!ReferenceEquals(process, primaryProcess) && process.PeakSnapshot != null && !process.IsPeakSnapshotCollected) {
                        CollectPeakSnapshotForProcess(process, false, token);
                    }
                }

                bool comparisonCollected = false;
                if (primaryProcess != null) {
                    comparisonCollected = CollectPeakSnapshotForProcess(primaryProcess, true, token);
                }

                // The job updates the comparison only when the primary path did not, after
                // resetting the token for its own progress.
                if (!comparisonCollected) {
                    token.Reset();
                    RunPeakSnapshotJob(job, token);
                }
            } finally {
                if (collecting) {
                    OnSnapshotCollecting(token);
                    OnPeakSnapshotChanged(EventArgs.Empty);
                    OnSnapshotsRead();
                }
            }
        }

        /// <summary>
        /// Suspends the session's processing and brackets the work with the custom starter's begin
        /// and end calls. It collects the pending peak only if one exists and has not been
        /// collected. Processing is always resumed and the peak comparison updated, even on
        /// failure. Returns true whenever isPrimary is set and the process had a pending peak
        /// object, whether or not this call collected it.
        /// </summary>
        private bool CollectPeakSnapshotForProcess(ProfiledProcess process, bool isPrimary, OpInfoToken token)
        {
            PeakCallback peak = null;
            ProcessSession session = FindProcessData(process);
            session.SuspendProcessing(token, false);
            ProcessInfo processInfo = session.ProcessInfo;
            if (CustomProcessStarter != null && processInfo != null) {
                CustomProcessStarter.BeginCollectSnapshot(processInfo.Id);
            }

            bool comparisonCollected = false;
            PrepareSnapshotCollection();
            try {
                peak = process.PendingPeak;
                if (peak != null && !process.IsPeakSnapshotCollected) {
                    process.BeginPeakSnapshotCollection();
                    SnapshotInfo snapshot = peak.Snapshot;
                    SessionFile.PrepareSnapshot(snapshot.HeaderId);
                    CollectPeakSnapshot(peak, token);
                    session.MarkPeakCollected();
                }
            } finally {
                if (CustomProcessStarter != null && processInfo != null) {
                    CustomProcessStarter.EndCollectSnapshot();
                }

                session.ResumeProcessing();
                if (isPrimary && peak != null) {
                    UpdatePeakComparison(peak.Snapshot, null, token);
                    comparisonCollected = true;
                } else {
                    UpdatePeakComparison(null, null, token);
                }
            }

            return comparisonCollected;
        }

        internal virtual bool SupportsLiveData
        {
            get { return true; }
        }

        /// <summary>
        /// Notifications run inside the write lock, but SyncRoot is pulsed after the lock is
        /// released, so StartAndWait can wake without contending for it. Setting the same state
        /// again does nothing.
        /// </summary>
        private void SetState(ActiveSessionState newState)
        {
            bool changed = false;
            using (EnterWrite()) {
                if (state != newState) {
                    state = newState;
                    OnStateChanged(state);
                    changed = true;
                }
            }

            if (changed) {
                lock (SyncRoot) {
                    Monitor.PulseAll(SyncRoot);
                }
            }
        }

        /// <summary>
        /// A non-empty name is kept unchanged. For dump import the dump file's name without its
        /// extension is used, and a non-fatal failure leaves the name empty. Otherwise the name is
        /// built from the snapshot counter or the debug label and the current local time, in the
        /// short date and short time formats.
        /// </summary>
        private string FormatName(string name, SnapshotCollection gcType)
        {
            if (string.IsNullOrEmpty(name)) {
                if (StartInfo.ProfilingType == ProfilingType.MemoryDumpImport) {
                    try {
                        name = Path.GetFileNameWithoutExtension(MemoryDumpFile);
                    } catch (Exception ex) {
                        if (ExceptionManager.IsFatalException(ex)) {
                            throw;
                        }
                    }
                } else {
                    DateTime now = DateTime.Now;
                    if (gcType == SnapshotCollection.SessionDebugSnapshot) {
                        name = string.Format("Debug snapshot at {0:d} {1:t}", now, now);
                    } else {
                        name = string.Format("Snapshot {0} at {1:d} {2:t}", snapshotCounter, now, now);
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// The timer is one-shot. The write lock makes disposing it and clearing the field a single
        /// step, so when two callbacks overlap only the one that still finds the timer queues a
        /// collection. The timer is armed again by AutoCollect or UpdateAutoCollectTimer.
        /// </summary>
        private void AutoCollectCallback()
        {
            Log.Info("autoCollect_Callback enter");
            using (EnterRead()) {
                if (State != ActiveSessionState.Running || autoCollectTimer == null) {
                    Log.Info("Session no longer running, aborting auto collect.");
                    return;
                }
            }

            bool collect = false;
            using (EnterWrite()) {
                Log.Info("Disposing autocollect timer.");
                if (autoCollectTimer != null) {
                    collect = true;
                    autoCollectTimer.Dispose();
                }
                autoCollectTimer = null;
            }

            if (collect) {
                Log.Info("Preparing autocollect.");
                QueueSnapshotOperation("Auto-collecting snapshot", AutoCollectOperation);
            }
            Log.Info("autoCollect_Callback leave");
        }

        /// <summary>
        /// Returns null for a null snapshot, the current comparison when it already has the default
        /// comparison header, a loaded snapshot for any other real header, and SnapshotInfo.None
        /// when there is no default comparison.
        /// </summary>
        private SnapshotInfo FindComparisonSnapshot(SnapshotInfo snapshot, SnapshotInfo currentComparison, OpInfoToken token)
        {
            SnapshotInfo comparison = null;
            if (snapshot != null) {
                ProcessSnapshotHeader header = SessionFile.FindDefaultComparisonSnapshot(snapshot.Header);
                if (currentComparison != null && ReferenceEquals(currentComparison.Header, header)) {
                    comparison = currentComparison;
                } else if (!ReferenceEquals(header, ProcessSnapshotHeader.Empty)) {
                    comparison = SnapshotLoader.LoadSnapshot(GetProcess(header.ProcessId), header, token);
                } else {
                    comparison = SnapshotInfo.None;
                }
            }
            return comparison;
        }

        /// <summary>
        /// Runs as a queued background operation while the session is Running. It checks for
        /// auto-stop, counts the collection, collects all processes when allowed, then checks for
        /// auto-stop again and arms the next one-shot timer. For example, with a stop count of 2:
        /// the first run collects and re-arms, and the second run collects and then stops.
        /// Non-fatal exceptions are only logged.
        /// </summary>
        private void AutoCollect(OpInfoToken token)
        {
            try {
                Log.Info("Entered Async busy for auto-collecting or auto-stop.");
                if (State == ActiveSessionState.Running) {
                    bool stopped = TryAutoStop(token);
                    if (!stopped) {
                        autoCollectCount++;
                        // Collection goes ahead when auto-stop is on, or while the
                        // triggered-snapshot counter is below its limit. Otherwise no new timer is
                        // armed, so automatic collection ends.
                        if (Settings.AutoStopSession || AutomaticSnapshotCounter < Settings.MaxTriggeredSnapShots) {
                            DateTime now = DateTime.Now;
                            string name = string.Format("Auto-collected snapshot {0} at {1:d} {2:t}", autoCollectCount, now, now);
                            AutomaticSnapshotCounter++;
                            Log.Info("Auto collecting snapshot asynchronously.");
                            token.Start(string.Format(CultureInfo.CurrentCulture, "Collecting automatic snapshot #{0}", autoCollectCount), false);

                            ProfiledProcess[] processes;
                            using (EnterRead()) {
                                processes = GetProfiledProcesses();
                            }

                            CollectSnapshotRelease(name, SnapshotCollection.FullGC, processes, token);
                            Log.Info("Snapshot auto collected asynchronously.");

                            bool continueCollecting;
                            using (EnterRead()) {
                                continueCollecting = State == ActiveSessionState.Running
                                                     && StartInfo.ProfilingType != ProfilingType.MemoryDumpImport;
                            }

                            if (continueCollecting) {
                                stopped = TryAutoStop(token);
                                if (!stopped) {
                                    Log.Info("Initiating next auto collect.");
                                    // The interval is read again from the settings. A period of -1
                                    // ms disables repeating, so each collection arms exactly one
                                    // next run.
                                    autoCollectInterval = TimeSpan.FromMinutes(Settings.AutoCollectInterval);
                                    autoCollectTimer = new Timer(AutoCollectTimerCallback, null, autoCollectInterval, TimeSpan.FromMilliseconds(-1));
                                }
                            } else {
                                Log.Info("No more autocollects.");
                            }
                        }
                    }
                } else {
                    Log.Info("Too many snapshots collected, ignoring auto collect.");
                }
            } catch (Exception ex) {
                Log.Error("autoCollect_Callback exception", ex);
                if (ExceptionManager.IsFatalException(ex)) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs each configured leak action in order: a full snapshot, still subject to the
        /// triggered limit that is checked again under the operation lock, then a session stop,
        /// then a UI request. ExceptionManager.UnexpectedException decides whether an exception is
        /// rethrown. Leak reports are resumed only when the method does not end with an exception.
        /// </summary>
        private void HandleLeakInternal(AsyncOp operation, ProfiledProcess process, MemoryLeak[] leaks)
        {
            try {
                OpInfoToken progress = operation.OpInfo.Token;
                if (Settings.MemLeakCollectFullSnapshot && AutomaticSnapshotCounter < Settings.MaxTriggeredSnapShots) {
                    using (ManualOpLock(operation)) {
                        if (AutomaticSnapshotCounter < Settings.MaxTriggeredSnapShots) {
                            AutomaticSnapshotCounter++;
                            try {
                                CollectSnapshotRelease(null, SnapshotCollection.FullGC,
                                                       new ProfiledProcess[] { process }, progress);
                            } catch (Exception ex) {
                                ExceptionManager.UnexpectedException(ex);
                            }
                        }
                    }
                }

                if (Settings.MemLeakStopSession) {
                    using (ManualOpLock(operation)) {
                        progress.Start("Stopping Session after Failed Assertion", false);
                        StopRelease(true, ProfilerStopReason.Normal, null, progress);
                    }
                }
                if (Settings.MemLeakStartUI && SessionCallbacks != null) {
                    EventInvoker.BeginInvokeAlways(new Action(SessionCallbacks.StartUIRequested));
                }
            } catch (Exception ex) {
                if (ExceptionManager.UnexpectedException(ex)) {
                    throw;
                }
            }

            ResumeMemoryLeaksReports(process);
        }

        /// <summary>
        /// Allowed only on a temporary session file. Debug snapshot headers are first removed from
        /// the file, and then all of their streams are removed within one update scope on the
        /// stream source.
        /// </summary>
        private void RemoveDebugSnapshots()
        {
            if (!SessionFile.IsTemporaryFile) {
                throw new InvalidOperationException("Can only remove debug snapshots from a temporary session file");
            }

            List<SnapshotHeader> removedSnapshots = new List<SnapshotHeader>();
            foreach (SnapshotHeader header in SessionFile.GetSnapshotHeaders()) {
                if (header.SnapshotGC == SnapshotCollection.SessionDebugSnapshot) {
                    SessionFile.RemoveSnapshot(header);
                    removedSnapshots.Add(header);
                }
            }

            if (removedSnapshots.Count > 0) {
                StreamSourceBase streamSource = SnapshotLoader.StreamSource;
                using (streamSource.BeginUpdate()) {
                    foreach (SnapshotHeader header in removedSnapshots) {
                        RemoveSnapshotStreams(header);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the stream of each process in the snapshot; the stream names come from
        /// SnapshotKeys for each process header.
        /// </summary>
        private void RemoveSnapshotStreams(SnapshotHeader header)
        {
            StreamSourceBase streamSource = SnapshotLoader.StreamSource;
            using (streamSource.BeginUpdate()) {
                foreach (ProcessSnapshotHeader processHeader in header.Processes) {
                    string streamName = SnapshotKeys.GetStreamName(processHeader);
                    streamSource.RemoveStream(streamName);
                }
            }
        }

        /// <summary>
        /// Rebuilds the timer when it is missing or its interval no longer matches the settings,
        /// and arms it only while the session is Running and not importing a dump. For example,
        /// with a 5 minute interval the timer first fires after 5 minutes, but an Attach session
        /// that has not auto-collected yet fires at once. When auto-collect is turned off, any
        /// timer is disposed.
        /// </summary>
        private void UpdateAutoCollectTimer()
        {
            using (EnterWrite()) {
                if (Settings.AutoCollectSnapshots) {
                    if (autoCollectTimer == null || autoCollectInterval != TimeSpan.FromMinutes(Settings.AutoCollectInterval)) {
                        if (autoCollectTimer != null) {
                            autoCollectTimer.Dispose();
                        }
                        autoCollectTimer = null;

                        if (State == ActiveSessionState.Running && StartInfo.ProfilingType != ProfilingType.MemoryDumpImport) {
                            autoCollectInterval = TimeSpan.FromMinutes(Settings.AutoCollectInterval);
                            TimeSpan dueTime = autoCollectInterval;
                            if (StartInfo.ProfilingType == ProfilingType.Attach && autoCollectCount == 0) {
                                dueTime = TimeSpan.Zero;
                            }
                            autoCollectTimer = new Timer(AutoCollectTimerCallback, null, dueTime, TimeSpan.FromMilliseconds(-1));
                        }
                    }
                } else if (autoCollectTimer != null) {
                    autoCollectTimer.Dispose();
                    autoCollectTimer = null;
                }
            }
        }

        /// <summary>
        /// Wraps the work in a background operation: the operation's token is started with the
        /// message, and the invoker runs under the operation's manual lock.
        /// </summary>
        internal void QueueSnapshotOperation(string message, OpInfoMethodInvoker invoker)
        {
            BackgroundProcess(new AsyncOpMethodInvoker(operation => {
                OpInfoToken token = operation.OpInfo.Token;
                token.Start(message, ProgressType.Unknown, false);
                using (ManualOpLock(operation)) {
                    invoker(token);
                }
            }));
        }

        /// <summary>
        /// Pushes the rules to the sessions only when a change was signalled, giving each session
        /// its own clone. The flag is then cleared, so unchanged rules are not copied again on
        /// later peak collections.
        /// </summary>
        private void ApplyInstanceDataCollectionRules()
        {
            using (EnterWrite()) {
                if (instanceRulesChanged) {
                    foreach (ProcessSession session in activeSessions) {
                        session.SetInstanceDataCollectionRules(InstanceDataCollectionRules.Clone());
                    }
                }
                instanceRulesChanged = false;
            }
        }

        /// <summary>
        /// Removes the previous temporary library file and folder first, so every call starts from
        /// an empty path. The symbol store location uses its cache folder. A specified file is
        /// copied into a new temporary folder; without a library name its file name is built from
        /// the image's architecture and file version, so a 64-bit file of version A.B.C.D becomes
        /// mscordacwks_AMD64_AMD64_A.B.C.D.dll. The path is set only after the copy succeeds;
        /// non-fatal failures are logged and leave it empty.
        /// </summary>
        private void UpdateDebugLibraryPath()
        {
            if (!string.IsNullOrEmpty(tempLibraryFile)) {
                TemporaryFileManager.RemoveTemporaryFile(tempLibraryFile);
                tempLibraryFile = null;
            }

            if (!string.IsNullOrEmpty(tempLibraryFolder)) {
                TemporaryFileManager.RemoveTemporaryFolder(tempLibraryFolder);
                tempLibraryFolder = null;
            }

            debugLibraryPath = string.Empty;
            if (dataAccessLibrarySettings != null) {
                switch (dataAccessLibrarySettings.Location) {
                    case DataAccessLibraryLocation.MicrosoftSymbolStore:
                        debugLibraryPath = dataAccessLibrarySettings.SymbolStoreCacheFolder;
                        break;
                    case DataAccessLibraryLocation.SpecifiedFile:
                        string specifiedFile = dataAccessLibrarySettings.SpecifiedFile;
                        if (!string.IsNullOrEmpty(specifiedFile)) {
                            try {
                                System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(specifiedFile);
                                bool is64Bit = DebuggingTools.Is64BitImage(specifiedFile);
                                tempLibraryFolder = TemporaryFileManager.CreateTemporaryFolder();
                                string fileName;
                                if (string.IsNullOrEmpty(dataAccessLibraryName)) {
                                    fileName = string.Format(CultureInfo.InvariantCulture, "mscordacwks_{0}_{0}_{1}.{2}.{3}.{4}.dll",
                                                             is64Bit ? "AMD64" : "x86",
                                                             versionInfo.FileMajorPart, versionInfo.FileMinorPart,
                                                             versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
                                } else {
                                    fileName = dataAccessLibraryName;
                                }
                                tempLibraryFile = Path.Combine(tempLibraryFolder, fileName);
                                TemporaryFileManager.AddTemporaryFile(tempLibraryFile);
                                File.Copy(specifiedFile, tempLibraryFile, true);
                                debugLibraryPath = tempLibraryFolder;
                            } catch (Exception ex) {
                                if (ExceptionManager.IsFatalException(ex)) {
                                    throw;
                                }
                                Log.Error("Failed to retrieve MsCorDacFolder form specific file.", ex);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Activate and Deactivate are called only when the Starting or Running state turns on or
        /// off, so repeated state changes do not call them twice in a row.
        /// </summary>
        private void UpdateProfilingIndicator()
        {
            using (EnterWrite()) {
                bool active = State == ActiveSessionState.Starting || State == ActiveSessionState.Running;
                if (active != profilingIndicatorActive) {
                    if (active) {
                        ProfilingIndicator.Activate();
                    } else {
                        ProfilingIndicator.Deactivate();
                    }
                    profilingIndicatorActive = active;
                }
            }
        }

        /// <summary>
        /// The timer's state argument is ignored.
        /// </summary>
        private void AutoCollectTimerCallback(object timerState)
        {
            AutoCollectCallback();
        }

        internal StatusMessageTracker StatusTracker
        {
            get { return statusTracker; }
            set { statusTracker = value; }
        }

        /// <summary>
        /// The flag is read at the next ApplyInstanceDataCollectionRules, which runs when peak
        /// snapshots are collected.
        /// </summary>
        private void OnInstanceDataCollectionRulesChanged(object sender, EventArgs e)
        {
            instanceRulesChanged = true;
        }

        private void OnInstanceDataCollectionRuleChanged(object sender, EventArgs e)
        {
            instanceRulesChanged = true;
        }

        /// <summary>
        /// Adapts AutoCollect to the signature that QueueSnapshotOperation expects.
        /// </summary>
        private void AutoCollectOperation(OpInfoToken token)
        {
            AutoCollect(token);
        }
    }
}
