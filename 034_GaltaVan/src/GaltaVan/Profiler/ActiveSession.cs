using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A running profiler session: it starts the profiled processes, collects snapshots from them and
    /// stops. The local and remote sessions derive from it and do the work; this class holds what they
    /// share: the id, the settings, the state events and the AsyncOp forms of their task methods.
    /// The session lives while it is referenced (AddRef/Release); the last Release stops it.
    /// </summary>
    public abstract partial class ActiveSession : ProfilerSession
    {
        private readonly SessionSettings settings = new SessionSettings();
        private readonly List<ProfiledProcess> processes = new List<ProfiledProcess>();
        private int refCount;
        private int busyCount;

        protected ActiveSession()
        {
            this.Id = new SessionId(Guid.NewGuid());
            this.AutoStop = true;
            this.AutoCompare = true;
        }

        protected ActiveSession(SessionId sessionId)
        {
            this.Id = sessionId;
            this.AutoStop = true;
            this.AutoCompare = true;
        }

        public event SessionStateEventHandler StateChanged;

        public event EventHandler PeakSnapshotCollected;

        public event EventHandler ProcessesChanged;

        public event EventHandler RuntimesChanged;

        /// <summary>
        /// Raised when the debugger data access hack failed; a handler sets Cancel to stop the session.
        /// </summary>
        public event CancelEventHandler SosHackFailed;

        public event EventHandler<SingleProcessApplicationRunningEventArgs> SingleProcessRunning;

        /// <summary>
        /// Raised when the data access library for the runtime of a memory dump cannot be found;
        /// a handler that sets Settings asks for another try.
        /// </summary>
        public event RuntimeVersionMismatchEventHandler RuntimeVersionMismatch;

        public SessionId Id { get; }

        public SessionSettings Settings
        {
            get { return this.settings; }
        }

        public abstract ActiveSessionState State { get; }

        public abstract string StopMessage { get; }

        public abstract ProfilerStopReason StopReason { get; }

        public virtual bool IsRemote
        {
            get { return false; }
        }

        /// <summary>
        /// The pipe the profiled processes connect to, or null while the session has none.
        /// </summary>
        public virtual string ConnectorPipeName
        {
            get { return null; }
        }

        /// <summary>
        /// When set, the session stops by itself once its last profiled process has exited.
        /// </summary>
        public bool AutoStop { get; set; }

        /// <summary>
        /// When set, each new snapshot is compared with the one before it.
        /// </summary>
        public bool AutoCompare { get; set; }

        /// <summary>
        /// When set, a pending peak snapshot is collected as the session stops.
        /// </summary>
        public bool CollectPeakOnStop { get; set; }

        /// <summary>
        /// The exit code of the primary profiled process, once it has exited.
        /// </summary>
        public int ProcessExitCode { get; protected set; }

        /// <summary>
        /// True while one of the session's operations (start, stop, snapshot) runs.
        /// </summary>
        public bool IsBusy
        {
            get { return Volatile.Read(ref this.busyCount) > 0; }
        }

        public EventInvoker EventInvoker { get; } = EventInvoker.Global;

        /// <summary>
        /// The primary profiled process, else the first one; null before a process has connected.
        /// </summary>
        public ProfiledProcess ProfiledProcess
        {
            get
            {
                lock (this.processes)
                {
                    return this.processes.FirstOrDefault(p => p.Header.IsPrimaryProcess)
                        ?? this.processes.FirstOrDefault();
                }
            }
        }

        public override ProfiledProcess PrimaryProcess
        {
            get { return this.ProfiledProcess; }
        }

        public override ProfiledProcess GetProcess(SessionProcessId processId)
        {
            lock (this.processes)
            {
                return this.processes.FirstOrDefault(p => p.Header.ProcessId.Equals(processId));
            }
        }

        /// <summary>
        /// True while a process has a peak snapshot whose collection hasn't begun.
        /// </summary>
        public bool HasPendingPeakSnapshot
        {
            get { return this.GetProfiledProcesses().Any(p => p.PeakSnapshot != null && !p.IsPeakSnapshotCollected); }
        }

        public bool IsPeakSnapshotCollected
        {
            get { return !this.HasPendingPeakSnapshot; }
        }

        public override ProfiledProcess[] GetProfiledProcesses()
        {
            lock (this.processes)
            {
                return this.processes.ToArray();
            }
        }

        public ProfiledProcess GetProcessFromOsPid(int osPid)
        {
            lock (this.processes)
            {
                return this.processes.FirstOrDefault(p => p.Header.OsPid == osPid);
            }
        }

        /// <summary>
        /// Adds a process that has connected to the session.
        /// </summary>
        internal void AddProcess(ProfiledProcess process)
        {
            lock (this.processes)
            {
                this.processes.Add(process);
            }
            this.OnProcessesChanged();
        }

        public override void AddRef()
        {
            Interlocked.Increment(ref this.refCount);
        }

        /// <summary>
        /// Drops a reference; the last one stops a session that still runs and closes it.
        /// </summary>
        public override void Release()
        {
            if (Interlocked.Decrement(ref this.refCount) == 0)
            {
                if (this.State != ActiveSessionState.Stopped && this.State != ActiveSessionState.Idle)
                    this.QuickStop();
                this.Close();
            }
        }

        public abstract Task StartAsync(TimeSpan connectTimeout, OpInfoToken opInfo);

        public abstract Task StopAsync(OpInfoToken opInfo);

        public abstract Task CollectPendingPeakSnapshotAsync(OpInfoToken opInfo);

        /// <summary>
        /// Collects a snapshot of the given processes (all of them when null) and returns its number.
        /// </summary>
        public abstract Task<int> CollectSnapshotAsync(string name, ICollection<ProfiledProcess> snapshotProcesses,
            SnapshotCollection snapshotGC, OpInfoToken opInfo);

        public abstract void ResumeMemoryLeaksReports(ProfiledProcess process);

        public AsyncOp CollectSnapshotAsync(SnapshotCollection snapshotGC)
        {
            return this.CollectSnapshotAsync(null, snapshotGC);
        }

        public AsyncOp CollectSnapshotAsync(string name, SnapshotCollection snapshotGC)
        {
            return this.RunBusy(token => this.CollectSnapshotAsync(name, null, snapshotGC, token));
        }

        public AsyncOp StartAsync(TimeSpan connectTimeout)
        {
            this.OnStarting();
            return this.RunBusy(token => this.StartAsync(connectTimeout, token));
        }

        public AsyncOp StopAsync()
        {
            return this.RunBusy(this.StopAsync);
        }

        public AsyncOp CollectPendingPeakSnapshotAsync()
        {
            return this.RunBusy(this.CollectPendingPeakSnapshotAsync);
        }

        public abstract void QuickStop();

        public virtual void QuickStop(bool wait)
        {
            this.QuickStop();
        }

        public abstract void ResetPeakSnapshot();

        public abstract bool HasDebugSnapshot(int procId);

        public abstract void InvalidateDebugSnapshot(int procId);

        internal virtual void OnSessionStateChanged(SessionStateEventArgs e)
        {
            SessionStateEventHandler handler = this.StateChanged;
            if (handler != null)
            {
                this.EventInvoker.BeginInvokeAlways(() => handler(this, e));
            }
        }

        internal virtual void OnPeakSnapshotChanged(EventArgs e)
        {
            EventHandler handler = this.PeakSnapshotCollected;
            if (handler != null)
            {
                this.EventInvoker.BeginInvokeAlways(() => handler(this, e));
            }
        }

        internal virtual void OnProcessesChanged()
        {
            EventHandler handler = this.ProcessesChanged;
            if (handler != null)
            {
                this.EventInvoker.BeginInvokeAlways(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// A process of the session has real-time data of a runtime it had none of before.
        /// </summary>
        internal void OnRuntimesChanged()
        {
            EventHandler handler = this.RuntimesChanged;
            if (handler != null)
            {
                this.EventInvoker.BeginInvokeAlways(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Raised synchronously, since the caller reads the handlers' answer from e.Cancel.
        /// </summary>
        internal void OnSosHackFailed(CancelEventArgs e)
        {
            CancelEventHandler handler = this.SosHackFailed;
            if (handler != null)
            {
                this.EventInvoker.Invoke(() => handler(this, e));
            }
        }

        private AsyncOp RunBusy(TaskMethodInvoker method)
        {
            Interlocked.Increment(ref this.busyCount);
            AsyncOp op = AsyncOp.Execute(method);
            op.GetResult(result => Interlocked.Decrement(ref this.busyCount));
            return op;
        }
    }
}
