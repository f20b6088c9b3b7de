using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace Profiler.Views
{
    /// <summary>
    /// Provider of series for the resource delta buffers.
    /// </summary>
    internal sealed class ResourceDeltaSeries :
        BufferedSeriesBase<RealTimeResourceDeltaBufferItem>
    {
        /// <summary>
        /// Passed to each new series when it is created; changing it later leaves existing series
        /// unchanged.
        /// </summary>
        private bool cumulative;

        internal ResourceDeltaSeries(EntryList entryList, bool cumulative) : base(entryList)
        {
            this.cumulative = cumulative;
        }

        internal bool Cumulative
        {
            get
            {
                return this.cumulative;
            }
            set
            {
                this.cumulative = value;
            }
        }

        /// <summary>
        /// Returns the delta buffer used to store the data.
        /// </summary>
        protected override CompressedBuffer<RealTimeResourceDeltaBufferItem> SelectBuffer(
            RealTimeDataEntry buffersData)
        {
            return ((RealTimeResourceEntry) buffersData).DeltaBuffer;
        }

        /// <summary>
        /// Creates a series for the supplied type of data.
        /// </summary>
        /// <returns>A chart series for the requested data type.</returns>
        public override ChartDataSource CreateSeries(EntryContext src, SeriesField dataType)
        {
            // The expanded buffer list is built once here and shared by the series returned for
            // this call.
            ExpandedBufferList<RealTimeResourceDeltaBufferItem> entries = this.Th(src);
            SeriesField valueType = dataType;
            switch (valueType)
            {
                // Both live counters use one series type; the requested field picks the value.
                case SeriesField.LiveInstancesCount:
                case SeriesField.LiveBytesCount:
                    return new ResourceLiveSeries(
                        dataType, src, entries,
                        this.cumulative);
                case SeriesField.AllocatedInstancesCount:
                case SeriesField.AllocatedBytesCount:
                    return new ResourceAllocSeries(
                        dataType, src, entries,
                        this.cumulative);
                // Only live and allocated counts are backed by the delta buffer; any other field
                // is rejected.
                default:
                    throw new ArgumentException();

            }
        }
    }
}
