/*
 * Plots finalized or undisposed instance counts for each GC report, positioned through the GC
 * report indices.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class TypeGcSeries : TypeCountSeriesBase<RealTimeTypeGcBufferItem> {
        internal TypeGcSeries(SeriesDataProvider<RealTimeTypeGcBufferItem> owner, j.PlotMetric type, ViewContext presenter, bool separateThrows) : base(owner, type, presenter, separateThrows) {
        }

        /// <summary>
        /// Called once from the base constructor.
        /// </summary>
        protected override HistoryBuffer<int> SelectReportIndices(RuntimeRealTimeData runtime) {
            return runtime.GcReportIndices;
        }

        /// <summary>
        /// FinalizedInstances and UndisposedInstances read their matching counts; any other kind
        /// throws InvalidOperationException.
        /// </summary>
        protected override long GetItemValue(ref RealTimeTypeGcBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.UndisposedInstances: return item.UndisposedInstancesCount;
                case j.PlotMetric.FinalizedInstances: return item.FinalizedInstancesCount;
                default: throw new InvalidOperationException();
            }
        }
    }
}
