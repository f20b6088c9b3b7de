using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// The real-time entries of one managed type in a process source, combined over the included
    /// runtimes, and the providers of its delta, GC and full GC series.
    /// </summary>
    internal class RealTimeTypeSource
    {
        internal RealTimeTypeSource(RealTimeProcessSource processSource, ManagedType type, RealTimeSeriesCache cache)
        {
            this.Type = type;
            this.CombinedTypeEntry = new CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeTypeEntry>(processSource);
            this.DeltaSeriesProvider = new TypeDeltaSeriesProvider(this, cache);
            this.GcSeriesProvider = new TypeGcSeriesProvider(this, cache);
            this.FullGcSeriesProvider = new TypeFullGcSeriesProvider(this, cache);
        }

        internal ManagedType Type { get; }

        internal CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeTypeEntry> CombinedTypeEntry { get; }

        internal TypeDeltaSeriesProvider DeltaSeriesProvider { get; }

        internal TypeGcSeriesProvider GcSeriesProvider { get; }

        internal TypeFullGcSeriesProvider FullGcSeriesProvider { get; }

        /// <summary>Returns whether the expansion of any provider changed.</summary>
        internal bool Update()
        {
            bool updated = this.DeltaSeriesProvider.Update();
            updated |= this.GcSeriesProvider.Update();
            updated |= this.FullGcSeriesProvider.Update();
            return updated;
        }
    }
}
