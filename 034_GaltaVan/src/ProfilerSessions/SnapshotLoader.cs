using System;
using System.Collections.Generic;
using System.IO;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace ProfilerSessions
{
    /// <summary>
    /// Reads the snapshots of a running session from its stream source into their headers. The
    /// streams have our session file layout (SessionFileWriter): the agent of a process delivers,
    /// with each snapshot, the metadata (and call stack functions) that its earlier snapshots did
    /// not hold, which is read at once into the process's own reader (ReadMetadata), so that all
    /// snapshots of a process share its types; the snapshot's own streams are read by LoadSnapshot.
    /// </summary>
    internal sealed class SnapshotLoader : IDisposable
    {
        private readonly Dictionary<SessionProcessId, SessionFileReader> readers = new Dictionary<SessionProcessId, SessionFileReader>();
        private readonly HashSet<ProcessSnapshotHeader> loaded = new HashSet<ProcessSnapshotHeader>();

        internal SnapshotLoader(StreamSourceBase streamSource)
        {
            this.StreamSource = streamSource;
        }

        internal StreamSourceBase StreamSource { get; }

        /// <summary>
        /// Reads the metadata (MetadataPath) or call stack functions (CallStacksPath) that a
        /// process's agent delivered with a snapshot.
        /// </summary>
        internal void ReadMetadata(SessionProcessId processId, string entryName, Stream stream)
        {
            SessionFileReader reader = this.GetReader(processId);
            if (entryName == SessionFileWriter.CallStacksPath)
                reader.ReadFunctions(stream);
            else
                reader.ReadMetadata(stream);
        }

        /// <summary>
        /// The process snapshot, read from its streams the first time it is asked for.
        /// </summary>
        internal SnapshotInfo LoadSnapshot(ProfiledProcess process, ProcessSnapshotHeader header, OpInfoToken token)
        {
            lock (this.loaded)
            {
                if (header.IsEmpty || !this.loaded.Add(header))
                    return new SnapshotInfo(header);
            }

            token.CheckCancelled();
            SessionFileReader reader = this.GetReader(header.ProcessId);
            string name = SnapshotKeys.GetStreamName(header);
            InstanceSnapshot instances = header.Instances;
            Dictionary<uint, CallStack> callStacks = null;
            using (Stream stream = this.StreamSource.OpenStream(name + SessionFileWriter.InstanceCallStacksPath))
            {
                if (stream != null)
                    callStacks = reader.ReadCallStacks(stream, process);
            }
            using (Stream stream = this.StreamSource.OpenStream(name + SessionFileWriter.SnapshotDataPath))
            {
                if (stream != null)
                    reader.ReadInstances(stream, instances, callStacks);
            }
            using (Stream stream = this.StreamSource.OpenStream(name + SessionFileWriter.RootsAndReferencesPath))
            {
                if (stream != null)
                    reader.ReadRoots(stream, instances);
            }
            SessionFileReader.AddTypes(process, instances);
            return new SnapshotInfo(header);
        }

        public void Dispose()
        {
            this.StreamSource.Dispose();
        }

        private SessionFileReader GetReader(SessionProcessId processId)
        {
            lock (this.readers)
            {
                SessionFileReader reader;
                if (!this.readers.TryGetValue(processId, out reader))
                {
                    reader = new SessionFileReader();
                    this.readers.Add(processId, reader);
                }
                return reader;
            }
        }
    }
}
