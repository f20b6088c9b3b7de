/*
 * Serves the same provider queries by delegating to DV. The local flag decides whether categories
 * and counters are listed at all, and when it is false those two methods return empty arrays
 * without calling DV. Listing and counter lookup run their DV call on the thread pool through
 * Task.Run, while the instance lookup calls DV.K on the caller's thread. Cancellation tokens and
 * isEnglishCounterName are never passed on.
 */
namespace A
{
    using System;

    using System.Diagnostics.PerformanceData;
    using System.Threading.Tasks;
    using System.Threading;

    using GaltaVan.Collections;
    using GaltaVan.Profiler.RealTime.PerfCounters;
    using GaltaVan.Profiler.Providers;

    internal class PerfCounterReportingLocal : IPerfCountersProvider
    {
        private readonly bool local;

        private readonly FO perfCounters;

        internal PerfCounterReportingLocal(FO owner, bool local)
        {
            this.perfCounters = owner;
            this.local = local;
        }

        public async Task<PerfCounterCategoryInfo[]> GetAvailableCategoriesAsync(CancellationToken cancellationToken)
        {
            if (local)
            {
                PerfCounterCategoryInfo[] categories = await Task.Run(() => DV.R());
                return categories;
            }
            else
            {
                return ArrayUtilities<PerfCounterCategoryInfo>.Empty;
            }
        }

        public async Task<PerformanceCounterInfo[]> GetAvailableCountersAsync(string category, CancellationToken cancellationToken)
        {
            PerformanceCounterInfo[] counters;
            if (local)
            {
                counters = await Task.Run(() => DV.J(category));
            }
            else
            {
                counters = ArrayUtilities<PerformanceCounterInfo>.Empty;
            }

            return counters;
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through
        /// IPerfCountersProvider; because this method is neither async nor uses Task.Run, an
        /// exception from DV.K is thrown directly to the caller instead of being stored in the
        /// returned task.
        /// </summary>
        Task<PerformanceCounterInstanceInfo> IPerfCountersProvider.GetPerfCounterInstanceInfoAsync(string perfCounterInstancePath, bool isEnglishCounterName, CancellationToken cancellationToken)
        {
            return Task.FromResult(DV.K(perfCounterInstancePath));
        }

        Task<PerformanceCounterInfo> IPerfCountersProvider.GetPerfCounterInfoAsync(string perfCounterPath, bool isEnglishCounterName, CancellationToken cancellationToken)
        {
            // Unlike the instance lookup, this call ignores the local flag and runs on the thread
            // pool, so an exception from DV.W faults the returned task.
            return Task.Run(() => DV.W(perfCounterPath));
        }
    }
}
