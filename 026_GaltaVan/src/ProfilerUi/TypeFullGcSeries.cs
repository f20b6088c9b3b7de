/*
 * Plots live or disposed counts for each full GC report, placed at report times through the full
 * GC report indices.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class TypeFullGcSeries : TypeCountSeriesBase<RealTimeTypeFullGcBufferItem> {
        internal TypeFullGcSeries(SeriesDataProvider<RealTimeTypeFullGcBufferItem> item, j.PlotMetric type, ViewContext presenter, bool separateThrows) : base(item, type, presenter, separateThrows) { }

        /// <summary>
        /// Supports LiveInstances, LiveBytes and DisposedInstances; any other kind throws
        /// ArgumentException.
        /// </summary>
        protected override long GetItemValue(ref RealTimeTypeFullGcBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.LiveInstances: return item.LiveInstancesCount;
                case j.PlotMetric.LiveBytes: return item.LiveBytesCount;
                case j.PlotMetric.DisposedInstances: return item.DisposedInstancesCount;
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Called once from the base constructor.
        /// </summary>
        protected override HistoryBuffer<int> SelectReportIndices(RuntimeRealTimeData runtime) {
            return runtime.FullGcReportIndices;
        }
    }
}
