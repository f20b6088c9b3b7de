using System;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The peak snapshot pending for a profiled process: the most memory in use seen so far.
    /// Sent from a remote agent with the session sync data.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public class PeakSnapshotInfo : IEquatable<PeakSnapshotInfo>
    {
        public PeakSnapshotInfo(SessionProcessId processId, long totalBytesCount)
        {
            this.ProcessId = processId;
            this.TotalBytesCount = totalBytesCount;
        }

        [DataMember]
        public SessionProcessId ProcessId { get; private set; }

        [DataMember]
        public long TotalBytesCount { get; private set; }

        public bool Equals(PeakSnapshotInfo other)
        {
            return other != null && other.ProcessId == this.ProcessId && other.TotalBytesCount == this.TotalBytesCount;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PeakSnapshotInfo);
        }

        public override int GetHashCode()
        {
            return this.ProcessId.GetHashCode() ^ this.TotalBytesCount.GetHashCode();
        }
    }
}
