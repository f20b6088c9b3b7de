using System;

using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The part of a snapshot that belongs to one profiled process: the process id and the
    /// instances collected from it. Empty stands for "no snapshot", e.g. the comparison side when
    /// a single snapshot is shown.
    /// </summary>
    public class ProcessSnapshotHeader
    {
        public static readonly ProcessSnapshotHeader Empty = new ProcessSnapshotHeader(SnapshotHeader.Empty, default(SessionProcessId), new InstanceSnapshot());

        private readonly SnapshotHeader snapshot;
        private readonly SessionProcessId processId;
        private readonly InstanceSnapshot instances;

        internal ProcessSnapshotHeader(SnapshotHeader snapshot, SessionProcessId processId, InstanceSnapshot instances)
        {
            if (snapshot == null)
                throw new ArgumentNullException(nameof(snapshot));
            if (instances == null)
                throw new ArgumentNullException(nameof(instances));
            this.snapshot = snapshot;
            this.processId = processId;
            this.instances = instances;
        }

        public SnapshotHeader Snapshot
        {
            get { return this.snapshot; }
        }

        public SessionProcessId ProcessId
        {
            get { return this.processId; }
        }

        public string Name
        {
            get { return this.snapshot.Name; }
        }

        public SnapshotCollection SnapshotGC
        {
            get { return this.snapshot.SnapshotGC; }
        }

        /// <summary>
        /// The state of the finalizer thread when the snapshot was collected; null when the
        /// collector did not record it.
        /// </summary>
        public FinalizersInfo FinalizersInfo { get; internal set; }

        public bool IsEmpty
        {
            get { return object.ReferenceEquals(this, Empty); }
        }

        /// <summary>
        /// The instances of the process at the time of the snapshot.
        /// </summary>
        public InstanceSnapshot Instances
        {
            get { return this.instances; }
        }

        /// <summary>
        /// An iterator of the references of the snapshot's instances, without those that the
        /// filter hides.
        /// </summary>
        public InstanceSnapshot.InstanceReferencesIterator InstanceReferences(ReferencesFilter filter)
        {
            return new InstanceSnapshot.InstanceReferencesIterator(this.instances, filter);
        }

        public long InstanceDataSize
        {
            get { return this.instances.TotalSize; }
        }

        /// <summary>
        /// How long the process had run when the snapshot was collected, as the session stores it.
        /// </summary>
        public TimeSpan AccumulatedRuntime { get; internal set; }

        /// <summary>
        /// Whether both headers hold data of the same process of the same session.
        /// </summary>
        public bool SameProcess(ProcessSnapshotHeader other)
        {
            return other != null && this.snapshot.SameSession(other.snapshot) && this.processId.Equals(other.processId);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
