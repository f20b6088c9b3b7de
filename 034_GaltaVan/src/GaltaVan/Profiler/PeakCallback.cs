using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The peak snapshot that a profiled process holds back for its session: the snapshot reserved
    /// for it when the process reached its peak, and the call that collects its data.
    /// </summary>
    public abstract class PeakCallback
    {
        protected PeakCallback(SnapshotInfo snapshot)
        {
            this.Snapshot = snapshot;
        }

        /// <summary>
        /// The peak snapshot; its instances are read by Collect.
        /// </summary>
        public SnapshotInfo Snapshot { get; }

        /// <summary>
        /// Reads the data of the peak snapshot from the process into Snapshot.
        /// </summary>
        public abstract void Collect(OpInfoToken token);
    }
}
