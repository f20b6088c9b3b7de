/*
 * Per-session performance counter contract: list the counter categories, or the counters in one
 * category, for a session id. The client contract reuses the service contract name and inherits
 * its operations. It adds Begin/End pairs so callers can query without blocking.
 */
using GaltaVan.Diagnostics;
using System;
using System.ServiceModel;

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

    [ServiceContract(Name = "IPerfCountersService")]
    public interface IPerfCountersServiceClient : IPerfCountersService
    {
        /// <summary>
        /// Pairs with EndGetPerfCounterCategories, which yields the same array the synchronous call
        /// returns.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetPerfCounterCategories(SessionId sessionId, AsyncCallback callback, object asyncState);
        RealTime.PerfCounters.PerfCounterCategoryInfo[] EndGetPerfCounterCategories(IAsyncResult res);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetPerfCounters(SessionId sessionId, string category, AsyncCallback callback, object asyncState);
        RealTime.PerfCounters.PerformanceCounterInfo[] EndGetPerfCounters(IAsyncResult res);
    }
}
