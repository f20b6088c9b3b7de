using GaltaVan.Profiler.Providers;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    /// <summary>
    /// Its members have no OperationContract attribute, so WCF exposes none of them as operations.
    /// </summary>
    [ServiceContract]
    public interface IPerfCountersProviderService
    {
        RealTime.PerfCounters.PerfCounterCategoryInfo[] GetAvailableCategories();

        RealTime.PerfCounters.PerformanceCounterInfo[] GetAvailableCounters(string category);

        RealTime.PerfCounters.PerformanceCounterInfo GetPerfCounterInfo(string perfCounterPath);
    }
}
