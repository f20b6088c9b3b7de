namespace A
{
    /// <summary>
    /// Buffer holding collected values of internal performance counters.
    /// </summary>
    internal interface IInternalPerfCounterBuffer : GaltaVan.Profiler.RealTime.PerfCounters.IPerfCounterBuffer
    {
        /// <summary>
        /// Overloads differ only in target; includeAll and startIndex mean the same in both.
        /// </summary>
        void WriteTo(VY target, bool includeAll, int startIndex);

        void WriteTo(System.IO.BinaryWriter writer, bool includeAll, int startIndex);

        int Capacity { get; set; }

        /// <summary>
        /// Snapshot of the buffer contents as data.
        /// </summary>
        GaltaVan.Profiler.RealTime.PerfCounters.CollectedPerformanceCounterBufferData GetCollectedData();
    }
}
