using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The real-time entry of a runtime: its GC and full GC reports.
    /// </summary>
    public class RealTimeRuntimeEntry : RealTimeDataEntry
    {
        internal RealTimeRuntimeEntry(ManagedRuntime runtime, CompressedBuffer<RealTimeRuntimeGcBufferItem> gcReports, CompressedBuffer<RealTimeRuntimeFullGcBufferItem> fullGcReports)
            : base(runtime)
        {
            this.GcReports = gcReports;
            this.FullGcReports = fullGcReports;
        }

        public CompressedBuffer<RealTimeRuntimeGcBufferItem> GcReports { get; }

        public CompressedBuffer<RealTimeRuntimeFullGcBufferItem> FullGcReports { get; }

        // Per-item sizes are 28 for a GC sample and 4 for a full GC sample.
        internal int CompressedSize
        {
            get { return this.GcReports.CompressedCount * 28 + this.FullGcReports.CompressedCount * 4; }
        }

        internal int ExpandedSize
        {
            get { return this.GcReports.ExpandedCount * 28 + this.FullGcReports.ExpandedCount * 4; }
        }

        /// <summary>
        /// Drops the GC samples before the given positions. The report index is not used: the
        /// runtime entry keeps no per-report buffer of its own.
        /// </summary>
        internal void Reduce(int analysisIndex, int finalizationBufferIndex, int fullGCBufferIndex)
        {
            this.GcReports.LinearIndexBase = finalizationBufferIndex;
            this.FullGcReports.LinearIndexBase = fullGCBufferIndex;
        }

        internal void Compact()
        {
            this.GcReports.Compact();
            this.FullGcReports.Compact();
        }
    }
}
