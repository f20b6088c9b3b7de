using GaltaVan.Diagnostics;
using GaltaVan.ProfilerServices;
using GaltaVan.ServiceModel;
using System;
using System.ServiceModel;
using GaltaVan.ServiceModel.Composition;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract]
    public interface IPerfCountersService
    {
        [OperationContract]
        RealTime.PerfCounters.PerfCounterCategoryInfo[] GetPerfCounterCategories(SessionId sessionId);

        [OperationContract]
        RealTime.PerfCounters.PerformanceCounterInfo[] GetPerfCounters(SessionId sessionId, string category);
    }

    /// <summary>
    /// Inherits the sync operations and adds only the Begin and End pairs, under the service's own
    /// contract name.
    /// </summary>
    [ServiceContract(Name = "IPerfCountersService")]
    public interface IPerfCountersServiceClient : IPerfCountersService
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetPerfCounterCategories(SessionId sessionId, AsyncCallback callback, object asyncState);
        RealTime.PerfCounters.PerfCounterCategoryInfo[] EndGetPerfCounterCategories(IAsyncResult res);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetPerfCounters(SessionId sessionId, string category, AsyncCallback callback, object asyncState);
        RealTime.PerfCounters.PerformanceCounterInfo[] EndGetPerfCounters(IAsyncResult res);
    }
}
