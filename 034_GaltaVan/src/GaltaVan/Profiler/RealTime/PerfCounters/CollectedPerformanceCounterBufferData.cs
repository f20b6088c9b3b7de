namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// The values a performance counter buffer has collected, as its GetCollectedData hands them
    /// out.
    /// </summary>
    internal class CollectedPerformanceCounterBufferData
    {
    }
}
