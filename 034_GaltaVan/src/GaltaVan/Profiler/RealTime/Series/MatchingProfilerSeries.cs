/*
 * Maps a performance-counter series key for a .NET CLR memory statistic to the equivalent
 * managed-series key. A static dictionary, built once with the type, holds five such pairs. The
 * static lookup method only reads it, and instances carry no state.
 */
#region Using directives

using System.Collections.Generic;

#endregion Using directives

namespace GaltaVan.Profiler.RealTime.Series
{
    public class MatchingProfilerSeries
    {
        /// <summary>
        /// Only performance-counter keys are dictionary keys, so the mapping runs one way. Passing
        /// a managed key finds no match.
        /// </summary>
        static readonly Dictionary<FullRealTimeItemKey, FullRealTimeItemKey> MatchingItemId = new Dictionary<FullRealTimeItemKey, FullRealTimeItemKey>()
        {
            { new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.PerfCounters,
                @"\\.\.NET CLR Memory(__process__)\Allocated Bytes/sec"),
              new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.ManagedSeries,
                   "AllocedBytes") } ,

              { new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.PerfCounters,
                @"\\.\.NET CLR Memory(__process__)\# Bytes in all Heaps"),
              new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.ManagedSeries,
                   "TotalBytes") }

              , { new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.PerfCounters,
                @"\\.\.NET CLR Memory(__process__)\# Gen 0 Collections"),
              new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.ManagedSeries,
                   "Gen0GCs") }

              , { new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.PerfCounters,
                @"\\.\.NET CLR Memory(__process__)\# Gen 1 Collections"),
              new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.ManagedSeries,
                   "Gen1GCs") }

               , { new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.PerfCounters,
                @"\\.\.NET CLR Memory(__process__)\# Gen 2 Collections"),
              new FullRealTimeItemKey (
                KnownRealTimeSeriesFactories.ManagedSeries,
                   "Gen2GCs") }
        };

        public MatchingProfilerSeries()
        {
        }

        public static FullRealTimeItemKey GetMatchingProfilerSeries(FullRealTimeItemKey key)
        {
            // On a miss, value is left as default(FullRealTimeItemKey) and the bool result is
            // ignored. For example, the Gen 0 Collections counter key returns the Gen0GCs managed
            // key.
            MatchingItemId.TryGetValue(key, out var value);
            return value;
        }
    }
}
