using System;
using System.Threading.Tasks;

using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// What a session that profiles the processes of this machine (ProfilerSessions.
    /// ManagedProfilingSession) takes from its base: the host's process starter, the tracking and
    /// locking of its operations and background work, the hooks of its processes' life and peak
    /// settings, the collection of held-back peak snapshots, and the events of a memory dump import.
    /// </summary>
    public abstract partial class ActiveSession
    {
        private OperationTracker operationTracker;

        /// <summary>
        /// Raised when a module of a profiled process is unloaded.
        /// </summary>
        public event EventHandler ModuleUnloaded;

        /// <summary>
        /// Raised when the field values of an instance could not be evaluated.
        /// </summary>
        public event EventHandler EvaluationErrorOccured;

        /// <summary>
        /// The process starter that the program's host hands in for the sessions that profile the
        /// processes of this machine (e.g. one that runs them under another runtime's profiler);
        /// such a session starts with it as its CustomProcessStarter.
        /// </summary>
        public static ICustomProcessStarter HostProcessStarter { get; set; }

        /// <summary>
        /// The host's own starter of the session's processes (e.g. the debugger's, or one that starts
        /// them under another runtime); null starts them directly.
        /// </summary>
        public ICustomProcessStarter CustomProcessStarter { get; set; }

        internal OperationTracker OperationTracker
        {
            get
            {
                if (this.operationTracker == null)
                    this.operationTracker = new OperationTracker(this);
                return this.operationTracker;
            }
        }

        /// <summary>
        /// Takes the modify lock for a background operation, with the operation's cancellation; the
        /// lock is given back when the result is disposed.
        /// </summary>
        internal IDisposable ManualOpLock(AsyncOp operation)
        {
            return this.modifyLock.Enter(operation.OpInfo.CancellationToken);
        }

        /// <summary>
        /// Runs invoker as a background operation of its own; the host is told of the operation (OnBackgroundOperationStarted)
        /// before its work starts.
        /// </summary>
        internal AsyncOp BackgroundProcess(AsyncOpMethodInvoker invoker)
        {
            return this.RunAsOperation(operation => Task.Run(() =>
            {
                this.OnBackgroundOperationStarted(operation);
                invoker(operation);
            }));
        }

        /// <summary>
        /// Lets go of the session's processes once the session is closed; sessions that hold
        /// resources per process (connections, started processes) override it.
        /// </summary>
        internal virtual void DisposeProcesses()
        {
        }

        /// <summary>
        /// Applies the peak memory settings after Settings changed: without peak tracking, the peak
        /// snapshots that processes hold back are dropped.
        /// </summary>
        internal virtual void ApplyPeakMemorySettings()
        {
            if (this.Settings.TrackPeakMemory)
                return;

            bool changed = false;
            foreach (ProfiledProcess process in this.GetProfiledProcesses())
            {
                if (process.PeakSnapshot != null && !process.IsPeakSnapshotCollected)
                {
                    process.PendingPeak = null;
                    process.ResetPeakSnapshot(null);
                    changed = true;
                }
            }
            if (changed)
                this.OnPeakSnapshotChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Readies the profiler's own memory for a snapshot about to be read: the data that the
        /// session no longer refers to is collected first.
        /// </summary>
        internal void PrepareSnapshotCollection()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Reads the data of a peak snapshot held back by a process and adds the snapshot to the
        /// session.
        /// </summary>
        internal void CollectPeakSnapshot(PeakCallback peak, OpInfoToken token)
        {
            peak.Collect(token);
            this.SessionFile.AddSnapshot(peak.Snapshot.Header.Snapshot);
        }

        /// <summary>
        /// Shows a collected peak snapshot in the comparison, compared with comparison (by default
        /// the process's snapshot before it); with no snapshot, the comparison is left as it is.
        /// </summary>
        internal void UpdatePeakComparison(SnapshotInfo snapshot, SnapshotInfo comparison, OpInfoToken token)
        {
            if (snapshot == null || this.Comparison == null)
                return;

            ProcessSnapshotHeader comparisonHeader = comparison != null
                ? comparison.Header
                : this.SessionFile.FindDefaultComparisonSnapshot(snapshot.Header);
            this.Comparison.CompareSnapshotsAsync(snapshot.Header, comparisonHeader, token).Wait();
        }

        /// <summary>
        /// Raised synchronously, since the caller reads the handlers' answer from e.Settings.
        /// </summary>
        internal void OnRuntimeVersionMismatch(RuntimeVersionMismatchEventArgs e)
        {
            RuntimeVersionMismatchEventHandler handler = this.RuntimeVersionMismatch;
            if (handler != null)
            {
                this.EventInvoker.Invoke(() => handler(this, e));
            }
        }

        internal void OnModuleUnloaded(EventArgs e)
        {
            EventHandler handler = this.ModuleUnloaded;
            if (handler != null)
            {
                this.EventInvoker.BeginInvokeAlways(() => handler(this, e));
            }
        }

        internal void OnEvaluationErrorOccured(EventArgs e)
        {
            EventHandler handler = this.EvaluationErrorOccured;
            if (handler != null)
            {
                this.EventInvoker.BeginInvokeAlways(() => handler(this, e));
            }
        }
    }
}
