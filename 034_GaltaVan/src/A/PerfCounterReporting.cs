/*
 * Answers performance counter provider queries from the counters already collected by a profiler
 * session, not from the live machine. Each method reads
 * session.RealTimeData.PerfCountersRealTimeData again on every call, and when that is null it
 * returns an empty array or a null result. Every result is an already completed task built
 * synchronously, and the cancellation tokens and isEnglishCounterName flags are never consulted.
 * Listings come from a linear scan of CollectedCounters, and lookups by path parse the input and
 * return the first collected counter whose Path matches exactly.
 */
namespace A
{
    using GaltaVan.Profiler.RealTime.PerfCounters;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.PerformanceData;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using System.IO;

    using GaltaVan.Collections;
    using GaltaVan.Profiler.Providers;

    // This implementation is mostly for simple static reporting.
    // Does not really support new instances becoming available.
    // Nor does not it support counters disappearing.
    internal class PerfCounterReporting : IPerfCountersProvider
    {
        /// <summary>
        /// The session whose real-time data backs every query; it is held for the lifetime of this
        /// provider.
        /// </summary>
        private readonly GaltaVan.Profiler.ProfilerSession session;

        public PerfCounterReporting(GaltaVan.Profiler.ProfilerSession session)
        {
            this.session = session;
        }

        public Task<PerfCounterCategoryInfo[]> GetAvailableCategoriesAsync(CancellationToken cancellationToken)
        {
            var perfCountersRealTimeData = session.RealTimeData.PerfCountersRealTimeData;
            if (perfCountersRealTimeData != null)
            {
                // Keyed by category name so that each category is reported once however many
                // counters it has; for example, three collected counters in one category and one
                // in another yield two entries.
                Dictionary<string, PerfCounterCategoryInfo> categoryMap
                    = new Dictionary<string, PerfCounterCategoryInfo>();

                foreach (CollectedPerformanceCounter collectedCounter in perfCountersRealTimeData.CollectedCounters)
                {
                    PerformanceCounterInfo counterInfo = collectedCounter.CounterInfo;
                    string category = counterInfo.Category;
                    PerfCounterCategoryInfo categoryInfo;
                    if (!categoryMap.TryGetValue(category, out categoryInfo))
                    {
                        // Categories are built only from what was collected, so a category with no
                        // collected counter is never listed, and the third argument is always an
                        // empty string.
                        categoryInfo = new PerfCounterCategoryInfo(counterInfo.Category, counterInfo.Category, "");
                        categoryMap.Add(category, categoryInfo);
                    }
                }

                // The order of the result follows Dictionary enumeration, which the Dictionary
                // type does not guarantee to match insertion order.
                return Task.FromResult(categoryMap.Values.ToArray());
            }

            return Task.FromResult(new PerfCounterCategoryInfo[0]);
        }

        public Task<PerformanceCounterInfo[]> GetAvailableCountersAsync(string category, CancellationToken cancellationToken)
        {
            var perfCountersRealTimeData = session.RealTimeData.PerfCountersRealTimeData;
            if (perfCountersRealTimeData != null)
            {
                List<PerformanceCounterInfo> availableCounters = new List<PerformanceCounterInfo>();

                foreach (CollectedPerformanceCounter collectedCounter in perfCountersRealTimeData.CollectedCounters)
                {
                    // The category match uses string equality, so it is ordinal and
                    // case-sensitive, and an unknown category yields an empty array rather than an
                    // error.
                    if (collectedCounter.CounterInfo.Category == category)
                    {
                        // Counters that are not single-instance get a fresh info object carrying
                        // the instance names currently held in their buffers.
                        if (collectedCounter.CounterInfo.InstanceType != PerfCounterInstanceType.Single)
                        {
                            IPerfCounterBuffer[] buffers = collectedCounter.GetBuffers();
                            var instanceNames = new List<string>();
                            foreach (IPerfCounterBuffer buffer in buffers)
                            {
                                // Buffers with a null or empty instance name are skipped, so the
                                // name list can be shorter than the buffer array.
                                if (!string.IsNullOrEmpty(buffer.InstanceName))
                                    instanceNames.Add(buffer.InstanceName);
                            }

                            PerformanceCounterInfo info = new PerformanceCounterInfo(
                                collectedCounter.Path,
                                collectedCounter.CounterInfo,
                                instanceNames);
                            availableCounters.Add(info);
                        }
                        else
                        {
                            // Single-instance counters are returned as their collected info
                            // object, without instance names added.
                            availableCounters.Add(collectedCounter.CounterInfo);
                        }
                    }
                }

                return Task.FromResult(availableCounters.ToArray());
            }

            return Task.FromResult(new PerformanceCounterInfo[0]);
        }

        public Task<PerformanceCounterInfo> GetPerfCounterInfoAsync(string perfCounterPath, bool isEnglishCounterName, CancellationToken cancellationToken)
        {
            var perfCountersRealTimeData = session.RealTimeData.PerfCountersRealTimeData;
            if (perfCountersRealTimeData != null)
            {
                // Only the parsed CounterPath is compared with each collected Path; the first
                // exact match wins, and no match gives a task whose result is null.
                string counterPath = PerfCounterPath.Parse(perfCounterPath, true).CounterPath;
                foreach (CollectedPerformanceCounter collectedCounter in perfCountersRealTimeData.CollectedCounters)
                {
                    PerformanceCounterInfo counterInfo = collectedCounter.CounterInfo;
                    if (counterInfo.Path == counterPath)
                    {
                        return Task.FromResult(counterInfo);
                    }
                }
            }

            return Task.FromResult<PerformanceCounterInfo>(null);
        }

        public Task<PerformanceCounterInstanceInfo> GetPerfCounterInstanceInfoAsync(string perfCounterInstancePath, bool isEnglishCounterName, CancellationToken cancellationToken)
        {
            var perfCountersRealTimeData = session.RealTimeData.PerfCountersRealTimeData;
            if (perfCountersRealTimeData != null)
            {
                // The parsed path is kept because its InstancePath and Instance go into the
                // result, while only its CounterPath is used for matching.
                var path = PerfCounterPath.Parse(perfCounterInstancePath,true);

                string counterPath = path.CounterPath;
                foreach (CollectedPerformanceCounter collectedCounter in perfCountersRealTimeData.CollectedCounters)
                {
                    PerformanceCounterInfo counterInfo = collectedCounter.CounterInfo;
                    if (counterInfo.Path == counterPath)
                    {
                        // The instance part of the input is not checked against the collected
                        // buffers; any instance on a matching counter produces a result.
                        return Task.FromResult(new PerformanceCounterInstanceInfo(
                            path.InstancePath,
                            counterInfo,
                            path.Instance));
                    }
                }
            }

            return Task.FromResult<PerformanceCounterInstanceInfo>(null);
        }
    }

}
