/*
 * Builds chart data views for real-time resource entries. The base class gets each entry's buffer
 * through GetDeltaBuffer, and CreateView takes the base-supplied view and wraps it in a series
 * type chosen by the metric. The includeZero flag is passed to either series type.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi
{
	/// <summary>
	/// Turns resource delta buffers into chart series; totals use ResourceDeltaSeries and allocation
	/// rates the windowed variant.
	/// </summary>
	internal sealed class ResourceDeltaBufferPresenter : DeltaBufferPresenterBase<RealTimeResourceDeltaBufferItem>
	{
        /// <summary>
        /// This value is copied into each series when it is created, so changing IncludeZero
        /// affects only views created afterwards.
        /// </summary>
        private bool includeZero;
        
        internal ResourceDeltaBufferPresenter(ResourceDeltaContext context, bool includeZero) : base(context) 
        {
            this.includeZero = includeZero;
        }

        internal bool IncludeZero
        {
            get { return this.includeZero; }
            set { this.includeZero = value; }
        }

        protected override CompressedBuffer<RealTimeResourceDeltaBufferItem> GetDeltaBuffer(RealTimeDataEntry entry)
        {
            // An entry that is not a RealTimeResourceEntry makes this cast throw
            // InvalidCastException.
            return ((RealTimeResourceEntry)entry).DeltaBuffer;
        }

        public override DataView CreateView(ViewContext context, PlotMetric metric)
        {
            DeltaBufferView<RealTimeResourceDeltaBufferItem> view = GetDataFieldContributor(context);

            switch (metric)
            {
                case PlotMetric.TotalInstances:
                case PlotMetric.TotalBytes:
                    return new ResourceDeltaSeries(metric, context, view, includeZero);

                // Rate metrics use the windowed series, and the same view and includeZero flag are
                // passed as for the totals.
                case PlotMetric.AllocsPerSec:
                case PlotMetric.BytesPerSec:
                    return new WindowedResourceDeltaSeries(metric, context, view, includeZero);

                // Metrics other than these four count and byte metrics are rejected with
                // ArgumentException.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
