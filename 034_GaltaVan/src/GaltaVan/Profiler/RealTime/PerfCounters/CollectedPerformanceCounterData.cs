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
        /// <summary>
        /// The counters the session collects (all of them with a session sync, the added one after
        /// adding a counter).
        /// </summary>
        [DataMember]
        public PerformanceCounterInfo[] Counters { get; set; }
    }
}
