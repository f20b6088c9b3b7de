using GaltaVan.Profiler;

namespace ProfilerSessions
{
    /// <summary>
    /// The names under which a running session keeps the streams of its snapshots: those of our
    /// session file layout (SessionFileWriter).
    /// </summary>
    internal static class SnapshotKeys
    {
        /// <summary>
        /// The name that the streams of a process snapshot are kept under, e.g.
        /// "snapshot_3\process_2\"; a stream of the snapshot is named by it and the stream's
        /// entry name (e.g. "snapshotdata.bin").
        /// </summary>
        internal static string GetStreamName(ProcessSnapshotHeader header)
        {
            return SessionFileWriter.GetSnapshotDir(header.Snapshot.SnapShotNumber, header.ProcessId);
        }
    }
}
