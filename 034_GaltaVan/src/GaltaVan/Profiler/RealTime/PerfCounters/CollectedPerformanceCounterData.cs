namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The performance counter values collected by a profiled process, as the session service
    /// hands them to the client with a session sync or after adding a counter.
    /// </summary>
    [DataContract]
    public class CollectedPerformanceCounterData
    {
    }
}
