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
    }
}
