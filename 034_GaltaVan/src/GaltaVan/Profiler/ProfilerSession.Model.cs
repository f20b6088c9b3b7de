using System.Collections.Generic;

using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A profiler session: the processes, snapshots and settings of one profiling run, either
    /// running (ActiveSession) or read from a session file. Its data is read under EnterRead.
    /// </summary>
    public class ProfilerSession : ReadWriteSynchronized
    {
        /// <summary>
        /// Number of the first profiled process; sessions older than version 1280 hold only it.
        /// </summary>
        public static readonly SessionProcessId MainProcessId = new SessionProcessId(1);

        protected ProfilerSession()
        {
            this.SessionFile = new SessionFile(this, null);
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
