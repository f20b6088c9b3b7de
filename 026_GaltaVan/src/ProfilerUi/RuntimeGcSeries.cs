/*
 * Plots runtime values recorded per GC report, such as GC counts by generation, root reference
 * counts or bytes moved, depending on Kind, placed at report times through the GC report indices.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class RuntimeGcSeries : TypeCountSeriesBase<RealTimeRuntimeGcBufferItem> {
        internal RuntimeGcSeries(SeriesDataProvider<RealTimeRuntimeGcBufferItem> item, j.PlotMetric type, ViewContext presenter, bool separateThrows) : base(item, type, presenter, separateThrows) {
        }

        /// <summary>
        /// Each supported j.PlotMetric maps to one item field, with Gen0GcCount, Gen1GcCount and
        /// Gen2GcCount reading the matching generation count; unsupported kinds throw
        /// InvalidOperationException.
        /// </summary>
        protected override long GetItemValue(ref RealTimeRuntimeGcBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.Gen0GcCount: return item.Gen0GcCount;
                case j.PlotMetric.Gen1GcCount: return item.Gen1GcCount;
                case j.PlotMetric.Gen2GcCount: return item.Gen2GcCount;
                case j.PlotMetric.GcRootReferences: return item.RootReferencesCount;
                case j.PlotMetric.GcNonNullRootReferences: return item.NonNullRootReferencesCount;
                case j.PlotMetric.GcBytesMoved: return item.BytesMoved;
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Called once from the base constructor to pick where report times are looked up.
        /// </summary>
        protected override HistoryBuffer<int> SelectReportIndices(RuntimeRealTimeData runtime) {
            return runtime.GcReportIndices;
        }
    }
}
