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
        public GaltaVan.Profiler.RealTime.SessionRealTimeData RealTimeData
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
        public AsyncOp SaveAsync(string fileName, SnapShotSaveSelection[] selections, bool saveAll)
        {
            return this.RunBusy(async token =>
            {
                await this.SaveAsync(fileName, selections, saveAll, token);
                this.SavedSessionFile = new SessionFileHeader(fileName);
            });
        }

        /// <summary>
        /// Writing a session file is the engine's part, and no writer of the format is in the
        /// program, so a session is saved only by a session type that writes its own file.
        /// </summary>
        public virtual Task SaveAsync(string fileName, SnapShotSaveSelection[] selections, bool saveAll, OpInfoToken opInfo)
        {
            return Task.FromException(new ProfilerException("The session cannot be saved to '" + fileName + "'."));
        }
    }
}
