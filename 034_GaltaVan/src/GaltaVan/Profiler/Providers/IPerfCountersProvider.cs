/*
 * Gives asynchronous access to performance counter metadata: categories, the counters in one
 * category, and instance or counter info for a counter path, each call cancellable. The factory
 * returns a provider for the local machine or one for a given profiler session, and passes
 * allowAsync through to it.
 */
using GaltaVan.Profiler.RealTime.PerfCounters;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Providers
{
    public interface IPerfCountersProvider
    {
        Task<PerfCounterCategoryInfo[]> GetAvailableCategoriesAsync(CancellationToken cancellationToken);

        Task<PerformanceCounterInfo[]> GetAvailableCountersAsync(string category, CancellationToken cancellationToken);

        Task<PerformanceCounterInstanceInfo> GetPerfCounterInstanceInfoAsync(string perfCounterPath, bool isEnglishCounterName, CancellationToken cancellationToken);

        Task<PerformanceCounterInfo> GetPerfCounterInfoAsync(string perfCounterPath, bool isEnglishCounterName, CancellationToken cancellationToken);
    }

    public interface IPerfCountersProviderFactory
    {
        IPerfCountersProvider GetLocalPerfCountersProvider(bool allowAsync);

        IPerfCountersProvider GetSessionPerfCountersProvider(ProfilerSession session, bool allowAsync);
    }
}
