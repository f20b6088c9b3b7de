using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using A;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// What a session that follows a profiling run elsewhere (NNS, run by a remote agent) gets
    /// from its base: the version of the data it holds, the locks of its operations, the hooks
    /// of its life (background work, close, save, sync) and the steps it takes after new data.
    /// </summary>
    public abstract partial class ActiveSession
    {
        private readonly ModifyLock modifyLock = new ModifyLock();
        private readonly ISessionFileTracker fileTracker;
        private readonly IPropertiesProvider configProperties;

        /// <summary>
        /// A session shown in comparison and known to fileTracker until it is closed (Close). The
        /// properties expand the name of the file the session is saved to when it ends. A session
        /// that follows a remote run (MK.S) holds real-time data until the run reports its settings
        /// (ApplyReportedSettings).
        /// </summary>
        internal ActiveSession(SessionId sessionId, ProfilerComparison comparison, bool sessionPlayback, bool isAttached,
            MK command, ISessionFileTracker fileTracker, IPropertiesProvider configProperties)
            : this(sessionId)
        {
            this.Comparison = comparison;
            this.IsAttached = isAttached;
            this.fileTracker = fileTracker;
            this.configProperties = configProperties;
            this.CollectRealTime = command == MK.S;
            fileTracker?.AddActiveSession(this);
        }

        /// <summary>
        /// The change count of the session data this session holds; data of an older or equal
        /// count is stale.
        /// </summary>
        internal int SyncChangeCount { get; set; }

        /// <summary>
        /// True once the session has been closed (Close); data that arrives later is not applied.
        /// </summary>
        internal bool IsClosed { get; private set; }

        /// <summary>
        /// The lock that one changing operation (start, stop, snapshot) holds at a time.
        /// </summary>
        internal ModifyLock ModifyLock
        {
            get { return this.modifyLock; }
        }

        internal IDisposable EnterModifyLock()
        {
            return this.modifyLock.Enter();
        }

        /// <summary>
        /// Takes the modify lock for op, which gives it back (ModifyLock.Exit) when it is done.
        /// </summary>
        internal void RE(AsyncOp op)
        {
            this.modifyLock.Enter(op.OpInfo.CancellationToken);
        }

        /// <summary>
        /// Marks the session busy while the returned scope is not disposed (a remote call runs).
        /// </summary>
        internal IDisposable EnterBusy()
        {
            Interlocked.Increment(ref this.busyCount);
            return new BusyScope(this);
        }

        /// <summary>
        /// Starts the session's background work; called as the session is started.
        /// </summary>
        internal virtual void OnStarting()
        {
        }

        /// <summary>
        /// Closes the session once it is no longer referenced.
        /// </summary>
        internal virtual void Close()
        {
            this.IsClosed = true;
            this.DisposeProcesses();
            this.fileTracker?.RemoveActiveSession(this);
        }

        /// <summary>
        /// Gets the data of the selected snapshots ready to be saved synchronously.
        /// </summary>
        internal virtual void PrepareSave(SnapShotSaveSelection[] selections, bool extraInfo)
        {
        }

        /// <summary>
        /// Gets the data of the selected snapshots (all when selections is null) ready to be saved.
        /// </summary>
        internal virtual Task PrepareSaveAsync(SnapShotSaveSelection[] selections, bool extraInfo, OpInfoToken opInfo)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Brings the session's data up to date with what syncOptions asks for.
        /// </summary>
        internal virtual Task SyncAsync(QuerySessionOptions syncOptions, OpInfoToken opInfo)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reserves the progress of the child operations of SyncAsync in opInfo.
        /// </summary>
        internal virtual void ReserveSyncProgress(OpInfoToken opInfo)
        {
        }

        /// <summary>
        /// Tells the host that the background operation bgOp has begun.
        /// </summary>
        internal virtual void OnBackgroundOperationStarted(AsyncOp bgOp)
        {
        }

        internal abstract ORS[] MB();

        public abstract Task AddPerfCounterAsync(string perfCounterPath, OpInfoToken opInfo);

        public abstract Task RemovePerfCounterAsync(string perfCounterPath, OpInfoToken opInfo);

        /// <summary>
        /// The file the session is saved to when it ends: the autosave pattern of its settings in
        /// the autosave folder.
        /// </summary>
        internal string GetAutosaveFilePath()
        {
            return SessionPathUtilities.CreateSessionPath(this.Settings.AutosaveFilePattern, this.Project?.NameWithoutExtension,
                this.Settings.AutosaveFolder, this.configProperties);
        }

        /// <summary>
        /// Takes the start infos of the processes that the session runs; the first one is the
        /// primary process's.
        /// </summary>
        internal void SetStartProcesses(ProfileProcessStartInfo[] startInfos)
        {
            this.StartProcesses = startInfos;
            this.StartInfo = startInfos.Length > 0 ? startInfos[0] : null;
        }

        /// <summary>
        /// Runs method as an operation of its own, handed the operation it runs in.
        /// </summary>
        internal AsyncOp RunAsOperation(Func<AsyncOp, Task> method)
        {
            var started = new TaskCompletionSource<AsyncOp>();
            Task task = started.Task.ContinueWith(t => method(t.Result), TaskScheduler.Default).Unwrap();
            var op = new AsyncOp(task, new OpInfo());
            started.SetResult(op);
            return op;
        }

        /// <summary>
        /// Compares the primary process's snapshot of snapshot number snapshotNo with the one of
        /// the snapshot before it (with nothing, when it is the first).
        /// </summary>
        internal async Task CompareWithPreviousSnapshotAsync(int snapshotNo, OpInfoToken opInfo)
        {
            ProfilerComparison comparison = this.Comparison;
            SnapshotHeader[] headers = this.SessionFile.GetSnapshotHeaders();
            int index = Array.FindIndex(headers, h => h.SnapShotNumber == snapshotNo);
            if (comparison == null || index < 0)
                return;

            ProfiledProcess primaryProcess = this.ProfiledProcess;
            ProcessSnapshotHeader primary = headers[index].Processes.FirstOrDefault(p => primaryProcess != null && p.ProcessId.Equals(primaryProcess.Header.ProcessId))
                ?? headers[index].Processes[0];
            ProcessSnapshotHeader previous = null;
            for (int i = index - 1; i >= 0 && previous == null; i--)
                previous = headers[i].Processes.FirstOrDefault(p => p.ProcessId.Equals(primary.ProcessId));

            await comparison.CompareSnapshotsAsync(primary, previous ?? ProcessSnapshotHeader.Empty, opInfo).ConfigureAwait(false);
        }

        private sealed class BusyScope : IDisposable
        {
            private ActiveSession session;

            internal BusyScope(ActiveSession session)
            {
                this.session = session;
            }

            public void Dispose()
            {
                ActiveSession busySession = Interlocked.Exchange(ref this.session, null);
                if (busySession != null)
                    Interlocked.Decrement(ref busySession.busyCount);
            }
        }
    }
}
