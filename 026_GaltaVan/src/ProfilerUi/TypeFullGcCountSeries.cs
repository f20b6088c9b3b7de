/*
 * Plots live instance, live byte or disposed instance counts for each full GC report, placed at
 * report times through the full GC report indices.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class TypeFullGcCountSeries : TypeCountSeriesBase<RealTimeTypeFullGcBufferItem> {
        internal TypeFullGcCountSeries(SeriesDataProvider<RealTimeTypeFullGcBufferItem> item, j.PlotMetric type, ViewContext presenter, bool separateThrows) : base(item, type, presenter, separateThrows) {
        }

        /// <summary>
        /// Called once from the base constructor.
        /// </summary>
        protected override HistoryBuffer<int> SelectReportIndices(RuntimeRealTimeData runtime) {
            return runtime.FullGcReportIndices;
        }

        /// <summary>
        /// LiveInstances, LiveBytes and DisposedInstances map to the matching item counts; other
        /// kinds throw InvalidOperationException.
        /// </summary>
        protected override long GetItemValue(ref RealTimeTypeFullGcBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.LiveInstances: return item.LiveInstancesCount;
                case j.PlotMetric.LiveBytes: return item.LiveBytesCount;
                case j.PlotMetric.DisposedInstances: return item.DisposedInstancesCount;
                default: throw new InvalidOperationException();
            }
        }
    }
}
