using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProfilerSessions
{
    /// <summary>
    /// The state of the local session and the work it hands to its process sessions: it is created
    /// from the project's start infos and settings, collects a snapshot from each of its running
    /// processes (CollectSnapshotRelease) and stops them (StopRelease, StopAfterFailed). The snapshot
    /// data comes from the processes' agents in our session file layout and is kept in a temporary
    /// stream source (SnapshotLoader).
    /// </summary>
    internal partial class ManagedProfilingSession
    {
        private static readonly ILogger Log;
        private static readonly OpId operationId1;
        private static readonly OpId operationId2;
        private static readonly OpId operationId3;
        private static readonly OpId operationId4;
        private static readonly OpId operationId5;
        private static readonly OpId operationId6;
        private static readonly OpId operationId7;
        private static readonly int[] progressSteps1;
        private static readonly int[] progressSteps2;
        private static readonly OperationWeight[] operationWeights;

        private readonly SparseSet<ProcessSession> activeSessions = new SparseSet<ProcessSession>(false);
        private readonly List<ProcessEntry> processEntries = new List<ProcessEntry>();
        private readonly HashSet<ProfiledProcess> connectedProcesses = new HashSet<ProfiledProcess>();
        private readonly Dictionary<int, bool> debugSnapshots = new Dictionary<int, bool>();
        private readonly object snapshotNumberLock = new object();
        private ActiveSessionState state;
        private string stopMessage;
        private ProfilerStopReason stopReason;
        private ConnectorPipe connectorPipe;
        private object singleProcessSyncRoot;
        private int singleProcessId;
        private int processIdCounter;
        private int sessionProcessIdCounter;
        private int snapshotCounter;
        private Timer autoCollectTimer;
        private TimeSpan autoCollectInterval;
        private int autoCollectCount;
        private bool instanceRulesChanged;
        private DataAccessLibrarySettings dataAccessLibrarySettings;
        private string dataAccessLibraryName;
        private string debugLibraryPath = string.Empty;
        private string tempLibraryFile;
        private string tempLibraryFolder;
        private bool specifiedFileApplied;
        private bool profilingIndicatorActive;
        private StatusMessageTracker statusTracker;

        /// <summary>
        /// A session of the processes that startInfos start (the first is the primary one), shown in
        /// comparison. Its processes are started through the starters of processStarterFactory and
        /// the host's process starter (ActiveSession.HostProcessStarter).
        /// </summary>
        internal ManagedProfilingSession(ProfilerComparison comparison, ProfilerProject project, IList<ProfileProcessStartInfo> startInfos,
            SessionSettings settings, DataCollectionRuleCollection dataCollectionRules, bool loadSymbols, ISessionFileTracker fileTracker,
            IPropertiesProvider configProperties, IProcessStarterFactory processStarterFactory)
            : base(new SessionId(Guid.NewGuid()), comparison, false, false, default(A.MK), fileTracker, configProperties)
        {
            if (startInfos == null || startInfos.Count == 0)
                throw new ArgumentException("No process to profile.", nameof(startInfos));

            this.Project = project;
            this.SetStartProcesses(startInfos.ToArray());
            if (settings != null)
                this.Settings.Assign(settings);
            this.ApplyReportedSettings();
            this.LoadSymbols = loadSymbols;
            this.IsAttached = this.StartInfo.ProfilingType == ProfilingType.Attach;
            this.DisplayName = project != null ? project.NameWithoutExtension : this.StartInfo.ProfilingName;
            this.ProcessStarterFactory = processStarterFactory ?? new StandardProcessStarterFactory();
            this.CustomProcessStarter = HostProcessStarter;
            this.SnapshotLoader = new SnapshotLoader(new TemporaryStreamSource());
            if (this.StartInfo.ProfilingType == ProfilingType.MemoryDumpImport)
                this.MemoryDumpFile = this.StartInfo.ProgramPath;

            this.InstanceDataCollectionRules = dataCollectionRules;
            if (dataCollectionRules != null)
                dataCollectionRules.RulesChanged += this.OnInstanceDataCollectionRulesChanged;
            this.Settings.PropertyChanged += (sender, e) => this.ApplyPeakMemorySettings();
        }

        internal IProcessStarterFactory ProcessStarterFactory { get; }

        /// <summary>
        /// The session's snapshots as its processes' agents deliver them.
        /// </summary>
        internal SnapshotLoader SnapshotLoader { get; }

        /// <summary>
        /// The snapshots that the session has collected on its own (auto-collected, triggered or at a
        /// memory leak), which Settings.MaxTriggeredSnapShots limits.
        /// </summary>
        internal int AutomaticSnapshotCounter { get; private set; }

        /// <summary>
        /// Told of each process that connects; null when nothing is told.
        /// </summary>
        internal ILogger ConnectionLogger { get; set; }

        /// <summary>
        /// The memory dump that the session imports; null for other sessions.
        /// </summary>
        internal string MemoryDumpFile { get; private set; }

        /// <summary>
        /// The runtime found in the imported memory dump; null until it is known.
        /// </summary>
        internal RuntimeInfo MemoryDumpInfo { get; set; }

        internal override A.ORS[] MB()
        {
            // The types of a local session's snapshots are read with their names.
            return new A.ORS[0];
        }

        public override Task AddPerfCounterAsync(string perfCounterPath, OpInfoToken opInfo)
        {
            throw new ProfilerException("The performance counter '" + perfCounterPath + "' cannot be collected: this session collects no performance counters.");
        }

        public override Task RemovePerfCounterAsync(string perfCounterPath, OpInfoToken opInfo)
        {
            // No performance counter is collected, so none is left to remove.
            return Task.FromResult(true);
        }

        internal override void Close()
        {
            base.Close();
            if (this.InstanceDataCollectionRules != null)
                this.InstanceDataCollectionRules.RulesChanged -= this.OnInstanceDataCollectionRulesChanged;
            this.SnapshotLoader.Dispose();
        }

        internal void SetActiveProcessStarter(ProcessStarter processStarter)
        {
            this.ActiveProcessStarter = processStarter;
        }

        /// <summary>
        /// The header of a new snapshot, with the next snapshot number and, for an empty name, the
        /// default name.
        /// </summary>
        internal SnapshotHeader CreateSnapshotHeader(string name, SnapshotCollection gcType)
        {
            lock (this.snapshotNumberLock)
            {
                this.snapshotCounter++;
                return new SnapshotHeader(this, this.snapshotCounter, this.FormatName(name, gcType), gcType);
            }
        }

        /// <summary>
        /// The process of a process session has ended with exitCode; the session keeps the exit code
        /// of its primary process.
        /// </summary>
        internal void OnProcessExited(ProcessSession session, int exitCode)
        {
            Log.Info(string.Format("Process {0} ended with exit code {1}.", session.ProcessInfo.Id, exitCode));
            if (ReferenceEquals(this.ProfiledProcess, session.Process))
                this.ProcessExitCode = exitCode;
        }

        /// <summary>
        /// Collects a snapshot of each of processes that still runs, adds it to the session and, with
        /// AutoCompare, compares it with the snapshot before it; returns its number. Callers hold the
        /// modify lock.
        /// </summary>
        private int CollectSnapshotRelease(string name, SnapshotCollection gcType, ICollection<ProfiledProcess> processes, OpInfoToken token)
        {
            using (Logger.LogScope(Log, "CollectSnapshot"))
            {
                if (this.State != ActiveSessionState.Running)
                    throw new ProfilerException("A snapshot can only be collected while the session is running.");

                this.ApplyInstanceDataCollectionRules();
                SnapshotHeader header = this.CreateSnapshotHeader(name, gcType);
                this.OnSnapshotCollecting(token);
                token.SetText("Collecting snapshot '" + header.Name + "'");

                foreach (ProfiledProcess process in processes)
                {
                    token.CheckCancelled();
                    if (!this.IsProcessRunning(process))
                        continue;

                    ProcessSession session = this.FindProcessData(process);
                    int processId = session.ProcessInfo.Id;
                    session.SuspendProcessing(token, true);
                    if (this.CustomProcessStarter != null)
                        this.CustomProcessStarter.BeginCollectSnapshot(processId);
                    if (this.SnapshotCallback != null)
                        this.SnapshotCallback.BeginCollectSnapshot(processId, gcType == SnapshotCollection.SessionDebugSnapshot);
                    try
                    {
                        ProcessSnapshotHeader processHeader = header.AddProcess(process.Id, new InstanceSnapshot());
                        session.CollectSnapshot(processHeader, gcType, token);
                    }
                    finally
                    {
                        if (this.SnapshotCallback != null)
                            this.SnapshotCallback.EndCollectSnapshot();
                        if (this.CustomProcessStarter != null)
                            this.CustomProcessStarter.EndCollectSnapshot();
                        session.ResumeProcessing();
                    }
                }

                if (header.Processes.Count == 0)
                    throw new ProfilerException("No profiled process is running, so no snapshot was collected.");

                if (gcType == SnapshotCollection.SessionDebugSnapshot)
                {
                    using (this.EnterWrite())
                        this.debugSnapshots[header.SnapShotNumber] = true;
                }
                this.SessionFile.AddSnapshot(header);

                if (this.AutoCompare && this.Comparison != null)
                {
                    ProfiledProcess primaryProcess = this.Comparison.PrimaryProcess ?? this.ProfiledProcess;
                    ProcessSnapshotHeader primary = header.Processes.FirstOrDefault(p => primaryProcess != null && p.ProcessId.Equals(primaryProcess.Id))
                        ?? header.Processes[0];
                    SnapshotInfo snapshot = this.SnapshotLoader.LoadSnapshot(this.GetProcess(primary.ProcessId), primary, token);
                    SnapshotInfo comparison = this.FindComparisonSnapshot(snapshot, null, token);
                    this.Comparison.CompareSnapshotsAsync(snapshot.Header, comparison.Header, token).Wait();
                }

                this.OnSnapshotsRead();
                return header.SnapShotNumber;
            }
        }

        /// <summary>
        /// Stops the session: a pending peak snapshot is collected first (with CollectPeakOnStop), then
        /// each process session stops (with stopProcesses, the processes that the session started end
        /// too), the starts are let go and the session takes no more connections. Afterwards the
        /// session is saved when its settings say so.
        /// </summary>
        private void StopRelease(bool stopProcesses, ProfilerStopReason reason, string additionalInfo, OpInfoToken token)
        {
            using (Logger.LogScope(Log, "StopRelease"))
            {
                bool wasRunning;
                using (this.EnterWrite())
                {
                    if (this.state == ActiveSessionState.Stopping || this.state == ActiveSessionState.Stopped)
                        return;
                    wasRunning = this.state == ActiveSessionState.Running;
                    this.SetStopState(reason, additionalInfo);
                    this.SetState(ActiveSessionState.Stopping);
                }

                try
                {
                    if (wasRunning && stopProcesses && this.CollectPeakOnStop)
                    {
                        try
                        {
                            this.CollectPeakSnapshots(true, this.GetProfiledProcesses(), token);
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionManager.IsFatalException(ex))
                                throw;
                            Log.Error("Failed to collect the peak snapshot as the session stopped.", ex);
                        }
                    }

                    bool endProcesses = stopProcesses && this.StartInfo.ProfilingType != ProfilingType.Attach;
                    ProcessSession[] sessions;
                    using (this.EnterRead())
                        sessions = this.activeSessions.ToArray();
                    foreach (ProcessSession session in sessions)
                    {
                        session.PrepareStop();
                        session.Stop(endProcesses, token);
                    }

                    foreach (ProcessEntry entry in this.GetProcessEntries())
                    {
                        bool connected = entry.ProcessInfo != null && sessions.Any(s => s.ProcessInfo.Id == entry.ProcessInfo.Id);
                        entry.Launcher.Stop(endProcesses && !connected, token);
                    }

                    if (this.connectorPipe != null)
                        this.connectorPipe.Dispose();

                    if (this.SessionFile.IsTemporaryFile && this.debugSnapshots.Count > 0)
                        this.RemoveDebugSnapshots();
                }
                finally
                {
                    this.SetState(ActiveSessionState.Stopped);
                }

                if (wasRunning && reason != ProfilerStopReason.Quick && this.Settings.SessionEndAction == SessionEndAction.SaveSession)
                {
                    string sessionFileName = this.GetAutosaveFilePath();
                    try
                    {
                        this.SaveAsync(sessionFileName, null, true, token).Wait();
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;
                        Log.Error(string.Format("Failed to save session file '{0}'", sessionFileName), ex);
                    }
                }
            }
        }

        /// <summary>
        /// A process session has ended on its own (its process ended or its connection was lost):
        /// it is stopped, and once no process of the session runs, the session stops too (with
        /// AutoStop).
        /// </summary>
        private void StopAfterFailed(ProcessSession session, ProfilerStopReason reason, string additionalInfo, OpInfoToken token)
        {
            session.Stop(false, token);

            bool anyRunning;
            using (this.EnterRead())
                anyRunning = this.activeSessions.ToArray().Any(s => s.State == ActiveSessionState.Running);
            if (!anyRunning && this.AutoStop)
                this.StopRelease(false, reason, additionalInfo, token);
        }
    }
}
