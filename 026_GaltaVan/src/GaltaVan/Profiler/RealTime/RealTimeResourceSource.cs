using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// The real-time entries of one unmanaged resource in a process source, and the provider of its
    /// delta series.
    /// </summary>
    internal class RealTimeResourceSource
    {
        internal RealTimeResourceSource(RealTimeProcessSource processSource, UnmanagedResource resource, RealTimeSeriesCache cache)
        {
            this.Resource = resource;
            this.CombinedResourceEntry = new CombinedRealTimeEntry<ResourceRealTimeData, RealTimeResourceEntry>(processSource);
            this.DeltaSeriesProvider = new ResourceDeltaSeriesProvider(this, this.CombinedResourceEntry, cache);
        }

        internal UnmanagedResource Resource { get; }

        internal CombinedRealTimeEntry<ResourceRealTimeData, RealTimeResourceEntry> CombinedResourceEntry { get; }

        internal ResourceDeltaSeriesProvider DeltaSeriesProvider { get; }
    }
}
