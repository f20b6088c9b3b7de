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

        public bool ContainsSnapshot(SnapshotHeader snapshotHeader)
        {
            lock (this.snapshotHeaders)
            {
                return this.snapshotHeaders.Contains(snapshotHeader);
            }
        }

        /// <summary>
        /// Adds a snapshot collected in the session.
        /// </summary>
        internal void AddSnapshot(SnapshotHeader snapshotHeader)
        {
            if (snapshotHeader == null)
                throw new ArgumentNullException(nameof(snapshotHeader));
            lock (this.snapshotHeaders)
            {
                this.snapshotHeaders.Add(snapshotHeader);
            }
            this.SnapshotsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
