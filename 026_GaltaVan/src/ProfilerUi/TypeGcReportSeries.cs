/*
 * Plots undisposed or finalized instance counts for each GC report, placed at report times through
 * the GC report indices.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class TypeGcReportSeries : TypeCountSeriesBase<RealTimeTypeGcBufferItem> {
        internal TypeGcReportSeries(SeriesDataProvider<RealTimeTypeGcBufferItem> owner, j.PlotMetric type, ViewContext presenter, bool separateThrows) : base(owner, type, presenter, separateThrows) {
        }

        /// <summary>
        /// UndisposedInstances and FinalizedInstances read the matching item counts; other kinds
        /// throw InvalidOperationException.
        /// </summary>
        protected override long GetItemValue(ref RealTimeTypeGcBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.UndisposedInstances: return item.UndisposedInstancesCount;
                case j.PlotMetric.FinalizedInstances: return item.FinalizedInstancesCount;
                default: throw new InvalidOperationException();
            }
        }

        protected override HistoryBuffer<int> SelectReportIndices(RuntimeRealTimeData runtime) {
            return runtime.GcReportIndices;
        }
    }
}
