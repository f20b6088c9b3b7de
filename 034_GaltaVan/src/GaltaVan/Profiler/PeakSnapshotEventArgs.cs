/*
 * Event data carrying one PeakSnapshotInfo, set by the internal constructor and read-only to other
 * code because the setter is private.
 */
using System;

namespace GaltaVan.Profiler
{
    public class PeakSnapshotEventArgs : EventArgs
    {
        private PeakSnapshotInfo peakSnapshot;

        internal PeakSnapshotEventArgs(PeakSnapshotInfo peakSnapshot)
        {
            this.PeakSnapshot = peakSnapshot;
        }

        public PeakSnapshotInfo PeakSnapshot
        {
            get { return peakSnapshot; }
            private set { peakSnapshot = value; }
        }
    }
}
