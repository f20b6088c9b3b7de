using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// What a running session hands to its host: the comparison it shows, the process it starts,
    /// the callbacks it reports to, the environment that connects a process to it, and saving.
    /// </summary>
    public abstract partial class ActiveSession
    {
        /// <summary>
        /// The comparison that shows the session's snapshots.
        /// </summary>
        public ProfilerComparison Comparison { get; protected set; }

        /// <summary>
        /// How the session's primary process is started.
        /// </summary>
        public ProfileProcessStartInfo StartInfo { get; protected set; }

        public ISessionCallbacks SessionCallbacks { get; set; }

        public ISnapshotCallback SnapshotCallback { get; set; }

        /// <summary>
        /// The file the session was saved to last; null while it hasn't been saved.
        /// </summary>
        public SessionFileHeader SavedSessionFile { get; protected set; }

        private GaltaVan.Profiler.RealTime.SessionRealTimeData realTimeData;

        /// <summary>
        /// The session's real-time data; null when the session doesn't collect real-time data.
        /// </summary>
        public override GaltaVan.Profiler.RealTime.SessionRealTimeData RealTimeData
        {
            get
            {
                if (!this.CollectRealTime)
                    return null;
                lock (this.processes)
                {
                    if (this.realTimeData == null)
                        this.realTimeData = new GaltaVan.Profiler.RealTime.SessionRealTimeData(this);
                    return this.realTimeData;
                }
            }
        }

        /// <summary>
        /// The starter of the processes that the session is starting; null when the session
        /// starts none.
        /// </summary>
        public ProcessStarter ActiveProcessStarter { get; protected set; }

        /// <summary>
        /// The pipe that a process started with startInfo connects to.
        /// </summary>
        public virtual string GetConnectorPipeName(ProfileProcessStartInfo startInfo)
        {
            return this.ConnectorPipeName;
        }

        /// <summary>
        /// The variables that a process started outside the session (e.g. by a debugger) needs
        /// to load the profiler and connect to this session.
        /// </summary>
        public IDictionary<string, string> GetProfilerEnvironment(ProfileProcessStartInfo startInfo)
        {
            var processStarter = new ProcessStarter(startInfo) { ConnectorPipeName = this.GetConnectorPipeName(startInfo) };
            return processStarter.GetProfilerEnvironment();
        }

        /// <summary>
        /// Saves the session to fileName: the selected snapshots, or all when selections is null.
        /// </summary>
        public override AsyncOp SaveAsync(string fileName, SnapShotSaveSelection[] selections, bool saveAll)
        {
            this.OnBeforeSave(EventArgs.Empty);
            return this.RunBusy(async token =>
            {
                this.ReserveSyncProgress(token);
                await this.PrepareSaveAsync(selections, saveAll, token);
                await this.SaveAsync(fileName, selections, saveAll, token);
                this.SavedSessionFile = new SessionFileHeader(fileName);
                this.ClearModified();
            });
        }

        public override bool HasRealTimeData
        {
            get { return this.RealTimeData?.HasRealTimeData ?? false; }
        }

        /// <summary>
        /// The project the session was started from; null when it was started without one.
        /// </summary>
        public ProfilerProject Project { get; protected internal set; }

        /// <summary>
        /// How each process that the session starts is started.
        /// </summary>
        public IList<ProfileProcessStartInfo> StartProcesses { get; protected set; }

        public DataCollectionRuleCollection InstanceDataCollectionRules { get; protected internal set; }

        public bool LoadSymbols { get; protected set; }

        /// <summary>
        /// The agent that runs a remote session and the credentials it was reached with; null for
        /// a local session.
        /// </summary>
        public virtual GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo RemoteAgentConnectionInfo
        {
            get { return null; }
        }

        public virtual GaltaVan.Profiler.Remote.IRemoteProfilingCredentialsProvider CredentialsProvider
        {
            get { return null; }
        }

        /// <summary>
        /// Where the data access library for the runtime of an imported memory dump is found.
        /// </summary>
        public abstract DataAccessLibrarySettings DataAccessLibrarySettings { get; set; }

        /// <summary>
        /// The operating system process of the session's process; null when the session can't
        /// reach it.
        /// </summary>
        public abstract GaltaVan.Diagnostics.ProcessInfo GetProcessInfo(SessionProcessId processId);

        /// <summary>
        /// The peak snapshot pending for the primary process, or null.
        /// </summary>
        public PeakSnapshotInfo PeakSnapshot
        {
            get { return this.ProfiledProcess?.PeakSnapshot; }
        }
    }
}
