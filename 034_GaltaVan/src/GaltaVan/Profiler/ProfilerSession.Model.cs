using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A profiler session: the processes, snapshots and settings of one profiling run, either
    /// running (ActiveSession) or read from a session file. Its data is read under EnterRead.
    /// </summary>
    public class ProfilerSession : ReadWriteSynchronized, IDisposable
    {
        /// <summary>
        /// Number of the first profiled process; sessions older than version 1280 hold only it.
        /// </summary>
        public static readonly SessionProcessId MainProcessId = new SessionProcessId(1);

        protected ProfilerSession()
        {
            this.SessionFile = new SessionFile(this, null);
            this.TrackModifications();
        }

        /// <summary>
        /// Takes the session flags from the settings the session was started with.
        /// </summary>
        protected ProfilerSession(SessionSettings settings, bool isAttached)
        {
            this.IsAttached = isAttached;
            this.InstanceTracking = settings.InstanceTracking;
            this.TrackHeapUtilization = settings.TrackHeapUtilization;
            this.DisposeTrackerEnabled = settings.EnableDisposeTracker;
            this.ResourceTrackerEnabled = settings.EnableResourceTracker;
            this.CollectRealTime = settings.CollectRealTime;
            this.InstanceAddressesIncluded = settings.IncludeInstanceAddress;
            this.AppDomainThreadTracking = settings.AppDomainThreadTracking;
            this.SessionFile = new SessionFile(this, null);
            this.TrackModifications();
        }

        /// <summary>
        /// Raised before the session is written to a file, so that the views can store their
        /// state in it.
        /// </summary>
        public event EventHandler BeforeSave;

        /// <summary>
        /// True when the session holds snapshots, filters or ignored issues not yet saved.
        /// </summary>
        public bool IsModified { get; protected set; }

        /// <summary>
        /// The filters stored with this session.
        /// </summary>
        public FilterDefinitionCollection Filters { get; } = new FilterDefinitionCollection();

        /// <summary>
        /// The per-type presentation (extra field columns and grid layout) of the instance lists.
        /// </summary>
        public TypePresentationDataStorage TypesPresentationData { get; } = new TypePresentationDataStorage();

        public bool HasAnySnapshot
        {
            get { return this.SessionFile.GetSnapshotHeaders().Length > 0; }
        }

        public virtual bool HasRealTimeData
        {
            get { return false; }
        }

        /// <summary>
        /// The session's real-time data; null when the session has none.
        /// </summary>
        public virtual GaltaVan.Profiler.RealTime.SessionRealTimeData RealTimeData
        {
            get { return null; }
        }

        /// <summary>
        /// The processes of the session; of a session without a process list, its primary process.
        /// </summary>
        public virtual ProfiledProcess[] GetProfiledProcesses()
        {
            ProfiledProcess process = this.PrimaryProcess;
            return process != null ? new[] { process } : new ProfiledProcess[0];
        }

        /// <summary>
        /// Holds a reference to the session; a session that lives only while referenced overrides
        /// this and Release.
        /// </summary>
        public virtual void AddRef()
        {
        }

        public virtual void Release()
        {
        }

        /// <summary>
        /// Lets go of a session read from a file; its data is read whole, so it keeps no file open.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Whether the session can be written back to its own file without asking for one; only
        /// a session type that keeps its own file can.
        /// </summary>
        public virtual bool CanQuickSave
        {
            get { return false; }
        }

        public virtual void QuickSave()
        {
            throw new ProfilerException("The session cannot be saved to '" + this.SessionFile.FilePath + "'.");
        }

        public void ClearModified()
        {
            this.IsModified = false;
        }

        /// <summary>
        /// Saves the session to fileName: the selected snapshots, or all when selections is null.
        /// The file becomes the session's file, and the session is no longer modified.
        /// </summary>
        public virtual AsyncOp SaveAsync(string fileName, SnapShotSaveSelection[] selections, bool saveAll)
        {
            this.OnBeforeSave(EventArgs.Empty);
            return AsyncOp.Execute(async token =>
            {
                await this.SaveAsync(fileName, selections, saveAll, token);
                this.SessionFile.FileHeader = new SessionFileHeader(fileName);
                this.ClearModified();
            });
        }

        /// <summary>
        /// Writes the session file (see SessionFileWriter).
        /// </summary>
        public virtual Task SaveAsync(string fileName, SnapShotSaveSelection[] selections, bool saveAll, OpInfoToken opInfo)
        {
            return Task.Run(() =>
            {
                using (this.EnterRead())
                    SessionFileWriter.Write(this, fileName, selections, opInfo);
            });
        }

        protected virtual void OnBeforeSave(EventArgs e)
        {
            this.BeforeSave?.Invoke(this, e);
        }

        private void TrackModifications()
        {
            this.SessionFile.SnapshotsChanged += (sender, e) => this.IsModified = true;
            this.Filters.Changed += (sender, e) => this.IsModified = true;
            this.IgnoredIssues.Changed += (sender, e) => this.IsModified = true;
        }

        /// <summary>
        /// The session's snapshots and the file they are kept in.
        /// </summary>
        public SessionFile SessionFile { get; protected set; }

        public virtual string DisplayName { get; protected set; }

        /// <summary>
        /// True when the profiler was attached to a running process, so instances created
        /// before the attach have no allocation information.
        /// </summary>
        public bool IsAttached { get; protected set; }

        public InstanceTracking InstanceTracking { get; protected set; }

        public bool TrackHeapUtilization { get; protected set; }

        public bool DisposeTrackerEnabled { get; protected set; }

        public bool ResourceTrackerEnabled { get; protected set; }

        public bool CollectRealTime { get; protected set; }

        public GaltaVan.Profiler.RealTime.Presenters.RealTimeLayoutsStorage RealTimeLayouts { get; protected internal set; }

        public bool InstanceAddressesIncluded { get; protected set; }

        public AppDomainThreadTracking AppDomainThreadTracking { get; protected set; }

        /// <summary>
        /// Instances are told apart per AppDomain whenever AppDomains are tracked.
        /// </summary>
        public bool AppDomainTrackerEnabled
        {
            get { return this.AppDomainThreadTracking != AppDomainThreadTracking.None; }
        }

        public virtual bool HasMemoryLeaks { get; protected set; }

        /// <summary>
        /// The issues ignored in this session only (the session storage of ignore rules).
        /// </summary>
        public GaltaVan.Profiler.Memory.Analysis.IgnoredIssuesCollection IgnoredIssues { get; } = new GaltaVan.Profiler.Memory.Analysis.IgnoredIssuesCollection();

        /// <summary>
        /// The analysis progress kept in memory for the comparisons of the session's snapshots.
        /// </summary>
        internal GaltaVan.Profiler.Memory.Analysis.CachedIssueSource CachedIssueSource { get; } = new GaltaVan.Profiler.Memory.Analysis.CachedIssueSource();

        /// <summary>
        /// The process the session profiles first; null while the session holds no process.
        /// </summary>
        public virtual ProfiledProcess PrimaryProcess
        {
            get { return null; }
        }

        /// <summary>
        /// The session's process with the given id, or null when it holds none by that id.
        /// </summary>
        public virtual ProfiledProcess GetProcess(SessionProcessId processId)
        {
            return null;
        }

        public InstanceSet CreateInstanceSet()
        {
            return new InstanceSet();
        }

        public InstanceSet CreateInstanceSet(IEnumerable<TypeInstanceId> instanceIds)
        {
            return new InstanceSet(instanceIds);
        }
    }
}
