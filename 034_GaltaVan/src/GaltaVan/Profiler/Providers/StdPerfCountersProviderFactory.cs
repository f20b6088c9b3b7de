namespace GaltaVan.Profiler.Providers
{
    /// <summary>
    /// The providers that the performance counter series use by default: the counters of a
    /// session are those collected in it. The local machine's counters would be read by
    /// PerfCounterReportingLocal, which is out (its owner FO and reader DV are in no file), so
    /// there is no local provider.
    /// </summary>
    public class StdPerfCountersProviderFactory : IPerfCountersProviderFactory
    {
        public IPerfCountersProvider GetLocalPerfCountersProvider(bool allowAsync)
        {
            return null;
        }

        public IPerfCountersProvider GetSessionPerfCountersProvider(ProfilerSession session, bool allowAsync)
        {
            return new A.PerfCounterReporting(session);
        }
    }
}
