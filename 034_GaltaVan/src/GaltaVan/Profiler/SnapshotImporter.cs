using System;
using System.IO;
using System.Threading.Tasks;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Reads the snapshot data of a download from the agent into the session's snapshots: W,
    /// then J for each process snapshot, then F. The streams have the layout of our session files
    /// (SessionFileWriter), named by their entry paths; their types are those of the data the
    /// session attached last (ActiveSession.AttachSessionData).
    /// </summary>
    internal sealed class SnapshotImporter
    {
        private readonly ActiveSession session;
        private bool updating;

        internal SnapshotImporter(ActiveSession session)
        {
            this.session = session;
        }

        internal void W()
        {
            if (this.updating)
                throw new InvalidOperationException("W must be followed by a call to F.");
            this.updating = true;
        }

        /// <summary>
        /// Reads the instances, roots and (when downloaded) field values of a process snapshot.
        /// Only the current parts of a snapshot have streams in our layout. A snapshot does not
        /// change once collected, so a process snapshot that already holds instances, or whose
        /// streams this download lacks, is left as it is.
        /// </summary>
        internal void J(ProcessSnapshotHeader header, ITempStreamProvider data, SnapshotDownloadState parts, OpInfoToken opInfo)
        {
            if (!this.updating)
                throw new InvalidOperationException("W must be called before J.");
            InstanceSnapshot instances = header.Instances;
            if ((parts & SnapshotDownloadState.Current) == 0 || instances.InstancesCount > 0)
                return;

            opInfo.CheckCancelled();
            string dir = SessionFileWriter.GetSnapshotDir(header.Snapshot.SnapShotNumber, header.ProcessId);
            SessionFileReader reader = this.session.AttachedData.Reader;
            using (Stream stream = data.GetDataStream(dir + SessionFileWriter.SnapshotDataPath, 0))
            {
                if (stream == null)
                    return;
                reader.ReadInstances(stream, instances);
            }

            using (Stream stream = data.GetDataStream(dir + SessionFileWriter.RootsAndReferencesPath, 0))
            {
                if (stream != null)
                    reader.ReadRoots(stream, instances);
            }

            using (Stream stream = data.GetDataStream(dir + SessionFileWriter.InstanceDataPath, 0))
            {
                if (stream != null)
                    SessionFileReader.ReadFieldValues(stream, instances);
            }

            ProfiledProcess process = this.session.GetProcess(header.ProcessId);
            if (process != null)
                SessionFileReader.AddTypes(process, instances);
        }

        /// <summary>
        /// Ends the update. When current is given, the comparison is set to show it against
        /// previous (nothing when previous is null); the returned task is that comparison.
        /// </summary>
        internal Task F(ProcessSnapshotHeader current, ProcessSnapshotHeader previous, OpInfoToken opInfo)
        {
            this.updating = false;
            ProfilerComparison comparison = this.session.Comparison;
            if (current == null || comparison == null)
                return Task.CompletedTask;
            return comparison.CompareSnapshotsAsync(current, previous ?? ProcessSnapshotHeader.Empty, opInfo);
        }
    }
}
