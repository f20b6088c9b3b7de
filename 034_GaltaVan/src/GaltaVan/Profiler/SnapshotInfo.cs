namespace GaltaVan.Profiler
{
    /// <summary>
    /// A process snapshot of a running session as it has been read: its header, which holds the
    /// instances. None stands for "no snapshot" (e.g. no snapshot to compare with).
    /// </summary>
    public sealed class SnapshotInfo
    {
        public static readonly SnapshotInfo None = new SnapshotInfo(ProcessSnapshotHeader.Empty);

        public SnapshotInfo(ProcessSnapshotHeader header)
        {
            this.Header = header;
        }

        public ProcessSnapshotHeader Header { get; }

        /// <summary>
        /// The number of the snapshot that the process snapshot belongs to.
        /// </summary>
        public int HeaderId
        {
            get { return this.Header.Snapshot.SnapShotNumber; }
        }
    }
}
