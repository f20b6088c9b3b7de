using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A snapshot of a session, as shown and saved: its number, name and comment, and one header
    /// per process that the snapshot holds data of. Empty stands for "no snapshot" (e.g. the
    /// comparison side of a single snapshot).
    /// </summary>
    public class SnapshotHeader : INotifyPropertyChanged
    {
        public static readonly SnapshotHeader Empty = new SnapshotHeader(null, 0, "Empty", SnapshotCollection.None);

        private readonly ProfilerSession session;
        private readonly int snapShotNumber;
        private readonly SnapshotCollection snapshotGC;
        private readonly List<ProcessSnapshotHeader> processes = new List<ProcessSnapshotHeader>();
        private string name;
        private string comment;

        public SnapshotHeader(ProfilerSession session, int snapShotNumber, string name, SnapshotCollection snapshotGC)
        {
            this.session = session;
            this.snapShotNumber = snapShotNumber;
            this.name = name;
            this.snapshotGC = snapshotGC;
            this.SnapshotTime = DateTime.Now;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The session the snapshot was collected in; null for Empty.
        /// </summary>
        public ProfilerSession Session
        {
            get { return this.session; }
        }

        public int SnapShotNumber
        {
            get { return this.snapShotNumber; }
        }

        public SnapshotCollection SnapshotGC
        {
            get { return this.snapshotGC; }
        }

        /// <summary>
        /// Empty for the Empty header, else File: a snapshot of the session's file.
        /// </summary>
        public SnapShotHeaderType HeaderType => this == Empty ? SnapShotHeaderType.Empty : SnapShotHeaderType.File;

        /// <summary>
        /// When the snapshot was collected; a header is made as its snapshot is collected.
        /// </summary>
        public DateTime SnapshotTime { get; internal set; }

        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        public string Comment
        {
            get { return this.comment; }
            set
            {
                if (this.comment != value)
                {
                    this.comment = value;
                    this.OnPropertyChanged(nameof(this.Comment));
                }
            }
        }

        /// <summary>
        /// The size of the instance data of all processes of the snapshot.
        /// </summary>
        public long InstanceDataSize
        {
            get
            {
                long size = 0;
                foreach (ProcessSnapshotHeader process in this.processes)
                    size += process.InstanceDataSize;
                return size;
            }
        }

        public ReadOnlyCollection<ProcessSnapshotHeader> Processes
        {
            get { return this.processes.AsReadOnly(); }
        }

        /// <summary>
        /// Adds the data of a process to the snapshot and returns its header.
        /// </summary>
        public ProcessSnapshotHeader AddProcess(SessionProcessId processId, InstanceSnapshot instances)
        {
            var process = new ProcessSnapshotHeader(this, processId, instances);
            this.processes.Add(process);
            return process;
        }

        /// <summary>
        /// Whether both snapshots belong to the same session.
        /// </summary>
        public bool SameSession(SnapshotHeader other)
        {
            return other != null && this.session != null && object.ReferenceEquals(this.session, other.session);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
