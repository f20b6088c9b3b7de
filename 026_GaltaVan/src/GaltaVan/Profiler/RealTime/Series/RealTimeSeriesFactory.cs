using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Base for sources of series: it lists categories and items, resolves descriptions by key, and
    /// creates the series objects.
    /// </summary>
    public abstract class RealTimeSeriesFactory
    {
        protected RealTimeSeriesFactory(RealTimeSeriesFactoryId id)
        {
            this.Id = id;
        }

        public RealTimeSeriesFactoryId Id { get; }

        /// <summary>
        /// Perform initialization before the series are added. E.g. create collectors that can fetch info
        /// </summary>
        public virtual Task PrepareAddSeriesAsync(RealTimeSource realTimeSource, RealTimeSeriesDescription seriesDescription)
        {
            // By default there is no preparation, and an already completed task is returned.
            return Task.FromResult(result: true);
        }

        public abstract Task<RealTimeItemDescription[]> GetAvailableItemsAsync(RealTimeSource realTimeSource, string categoryKey, NameProvider nameProvider, CancellationToken cancellationToken);
        public abstract Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(RealTimeSource realTimeSource, CancellationToken cancellationToken);

        public virtual RealTimeSeriesDescription[] GetAvailableGroupSeries(RealTimeSource realTimeSource, RealTimeGroupDescription group, NameProvider nameProvider)
        {
            // By default a group offers no series.
            return new RealTimeSeriesDescription[0];
        }

        public async Task<RealTimeGroupDescription> GetGroupDescriptionAsync(RealTimeSource realTimeSource, string groupKey, NameProvider nameProvider)
        {
            // Returns null when the key is unknown or resolves to a series rather than a group.
            return await GetItemDescriptionAsync(realTimeSource, groupKey, nameProvider).ConfigureAwait(false) as RealTimeGroupDescription;
        }

        public async Task<RealTimeSeriesDescription> GetSeriesDescriptionAsync(RealTimeSource realTimeSource, string seriesKey, NameProvider nameProvider)
        {
            // Returns null when the key is unknown or resolves to a group rather than a series.
            return await GetItemDescriptionAsync(realTimeSource, seriesKey, nameProvider).ConfigureAwait(false) as RealTimeSeriesDescription;
        }

        public abstract Task<RealTimeItemDescription> GetItemDescriptionAsync(RealTimeSource realTimeSource, string itemKey, NameProvider nameProvider);

        /// <summary>
        /// Test if a specific series/group is available to the current context.
        /// 
        /// This method is mostly used for testing. For most sources we know if a series should exist or not so we just need to check if it exists in a dict
        /// other sources e.g. MemStats needs PerformanceCouners to be ready etc.
        /// </summary>
        /// <param name="itemKey"></param>
        /// <returns></returns>
        public abstract bool IsItemAvailable(RealTimeSource realTimeSource, string itemKey);

        public abstract RealTimeSeries[] CreateSeries(RealTimeSource realTimeSource, string seriesKey, bool isDiscrete);
    }
}
