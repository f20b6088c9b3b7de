using GaltaVan.Profiler.Providers;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    /// <summary>
    /// Its members carry the OperationContract attribute, so WCF exposes them as operations.
    /// </summary>
    [ServiceContract]
    public interface IPerfCountersProviderService
    {
        [OperationContract]
        RealTime.PerfCounters.PerfCounterCategoryInfo[] GetAvailableCategories();

        [OperationContract]
        RealTime.PerfCounters.PerformanceCounterInfo[] GetAvailableCounters(string category);

        [OperationContract]
        RealTime.PerfCounters.PerformanceCounterInfo GetPerfCounterInfo(string perfCounterPath);
    }
}
