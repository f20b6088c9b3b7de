using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The snapshots of a session as they are kept in its session file: the headers in the order
    /// they were collected, the file they are kept in and the session flags saved with them.
    /// A running session writes a temporary file until it is saved.
    /// </summary>
    public class SessionFile
    {
        private readonly ProfilerSession session;
        private readonly List<SnapshotHeader> snapshotHeaders = new List<SnapshotHeader>();

        public SessionFile(ProfilerSession session, SessionFileHeader fileHeader)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            this.session = session;
            this.FileHeader = fileHeader;
        }

        public event EventHandler SnapshotsChanged;

        /// <summary>
        /// The file the session is kept in; null while a running session has none yet.
        /// </summary>
        public SessionFileHeader FileHeader { get; internal set; }

        public string FilePath
        {
            get { return this.FileHeader != null ? this.FileHeader.FilePath : null; }
        }

        /// <summary>
        /// True while the session has no file of its own: none at all, or a temporary one.
        /// </summary>
        public bool IsTemporaryFile
        {
            get { return this.FileHeader == null || this.FileHeader.IsTemporaryFile; }
        }

        /// <summary>
        /// When the session started; null before its first process has started.
        /// </summary>
        public DateTime? SessionStartTime { get; internal set; }

        public bool CollectRealTime
        {
            get { return this.session.CollectRealTime; }
        }

        public bool ResourceTrackerEnabled
        {
            get { return this.session.ResourceTrackerEnabled; }
        }

        /// <summary>
        /// The snapshots in the order they were collected. A snapshot whose data hasn't arrived
        /// from any process yet is left out unless includeEmpty is set.
        /// </summary>
        public SnapshotHeader[] GetSnapshotHeaders(bool includeEmpty = false)
        {
            lock (this.snapshotHeaders)
            {
                return this.snapshotHeaders.Where(h => includeEmpty || h.Processes.Count > 0).ToArray();
            }
        }

        /// <summary>
        /// The id of the session the file belongs to: the one its header names, else the running
        /// session's own.
        /// </summary>
        public SessionId SessionId
        {
            get
            {
                if (this.headerSessionId != SessionId.Empty)
                    return this.headerSessionId;
                var activeSession = this.session as ActiveSession;
                return activeSession != null ? activeSession.Id : SessionId.Empty;
            }
        }

        private SessionId headerSessionId;

        /// <summary>
        /// The headers of the session's processes.
        /// </summary>
        public IEnumerable<ProcessHeader> ProcessHeaders
        {
            get { return this.session.GetProfiledProcesses().Select(p => p.Header).ToArray(); }
        }

        /// <summary>
        /// All the snapshots, also those whose data hasn't arrived yet.
        /// </summary>
        internal SnapshotHeader[] GetAllSnapshotHeaders()
        {
            return this.GetSnapshotHeaders(true);
        }

        /// <summary>
        /// Takes the session id and start time of the header that the profiling run reports.
        /// </summary>
        internal void TakeReportedHeader(GaltaVan.NetMemProfiler.Core.Serialization.SessionFileHeader header)
        {
            if (!string.IsNullOrEmpty(header.SessionId))
                this.headerSessionId = new SessionId(header.SessionId);
            DateTime startTime;
            if (DateTime.TryParse(header.SessionStartTime, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out startTime))
                this.SessionStartTime = startTime;
        }

        /// <summary>
        /// Adds the snapshots of headers that the file doesn't hold yet and takes the names,
        /// comments and new processes of the others; true when a snapshot was added or changed.
        /// </summary>
        internal bool UpdateSnapshotHeaders(GaltaVan.NetMemProfiler.Core.Serialization.SnapshotHeader[] headers)
        {
            if (headers == null)
                return false;

            bool changed = false;
            foreach (var header in headers)
            {
                SnapshotHeader snapshotHeader;
                lock (this.snapshotHeaders)
                    snapshotHeader = this.snapshotHeaders.FirstOrDefault(h => h.SnapShotNumber == header.SnapshotNo);
                if (snapshotHeader == null)
                {
                    snapshotHeader = new SnapshotHeader(this.session, header.SnapshotNo, header.Name, (SnapshotCollection)header.SnapshotCollection);
                    DateTime snapshotTime;
                    if (DateTime.TryParse(header.SnapshotTime, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.RoundtripKind, out snapshotTime))
                        snapshotHeader.SnapshotTime = snapshotTime;
                    snapshotHeader.Comment = header.Comment;
                    AddProcesses(snapshotHeader, header.Processes);
                    this.AddSnapshot(snapshotHeader);
                    changed = true;
                }
                else
                {
                    if (snapshotHeader.Name != header.Name || snapshotHeader.Comment != header.Comment)
                    {
                        snapshotHeader.Name = header.Name;
                        snapshotHeader.Comment = header.Comment;
                        changed = true;
                    }
                    changed |= AddProcesses(snapshotHeader, header.Processes);
                }
            }
            return changed;
        }

        /// <summary>
        /// Adds the processes that the snapshot holds data of, with no instances yet (they are read
        /// when the snapshot's data is downloaded); true when a process was added.
        /// </summary>
        private static bool AddProcesses(SnapshotHeader snapshotHeader, GaltaVan.NetMemProfiler.Core.Serialization.ProcessSnapshotHeader[] processes)
        {
            bool added = false;
            foreach (var process in processes ?? new GaltaVan.NetMemProfiler.Core.Serialization.ProcessSnapshotHeader[0])
            {
                var processId = new SessionProcessId(process.ProcessId);
                if (snapshotHeader.Processes.Any(p => p.ProcessId.Equals(processId)))
                    continue;
                TimeSpan runtime;
                TimeSpan.TryParse(process.AccumulatedRuntime, System.Globalization.CultureInfo.InvariantCulture, out runtime);
                snapshotHeader.AddProcess(processId, new GaltaVan.Profiler.Memory.InstanceSnapshot()).AccumulatedRuntime = runtime;
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Tells the listeners that the snapshots' data has changed.
        /// </summary>
        internal void OnSnapshotsChanged()
        {
            this.SnapshotsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool ContainsSnapshot(SnapshotHeader snapshotHeader)
        {
            lock (this.snapshotHeaders)
            {
                return this.snapshotHeaders.Contains(snapshotHeader);
            }
        }

        /// <summary>
        /// Removes a snapshot, e.g. a debug snapshot of a temporary session file.
        /// </summary>
        internal void RemoveSnapshot(SnapshotHeader snapshotHeader)
        {
            bool removed;
            lock (this.snapshotHeaders)
            {
                removed = this.snapshotHeaders.Remove(snapshotHeader);
            }
            if (removed)
                this.SnapshotsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes room for the snapshot of the given number before its data is collected: a snapshot
        /// of that number that the file already holds (left by an earlier try) is removed, so the
        /// snapshot collected under it is added once.
        /// </summary>
        internal void PrepareSnapshot(int snapshotNumber)
        {
            SnapshotHeader earlier;
            lock (this.snapshotHeaders)
            {
                earlier = this.snapshotHeaders.FirstOrDefault(h => h.SnapShotNumber == snapshotNumber);
            }
            if (earlier != null)
                this.RemoveSnapshot(earlier);
        }

        /// <summary>
        /// The process snapshot that processSnapshot is compared with by default: the same process's
        /// data in the latest earlier snapshot; ProcessSnapshotHeader.Empty when there is none.
        /// </summary>
        internal ProcessSnapshotHeader FindDefaultComparisonSnapshot(ProcessSnapshotHeader processSnapshot)
        {
            lock (this.snapshotHeaders)
            {
                return this.snapshotHeaders
                    .Where(h => h.SnapShotNumber < processSnapshot.Snapshot.SnapShotNumber)
                    .SelectMany(h => h.Processes)
                    .LastOrDefault(p => p.ProcessId.Equals(processSnapshot.ProcessId)) ?? ProcessSnapshotHeader.Empty;
            }
        }

        /// <summary>
        /// Adds a snapshot collected in the session. Renaming or commenting it later changes the
        /// snapshots too.
        /// </summary>
        internal void AddSnapshot(SnapshotHeader snapshotHeader)
        {
            if (snapshotHeader == null)
                throw new ArgumentNullException(nameof(snapshotHeader));
            lock (this.snapshotHeaders)
            {
                this.snapshotHeaders.Add(snapshotHeader);
            }
            snapshotHeader.PropertyChanged += (sender, e) => this.OnSnapshotsChanged();
            this.SnapshotsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
