/*
 * Plots the object reference count recorded for each full GC report, placed at report times
 * through the full GC report indices.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class RuntimeFullGcReferenceSeries : TypeCountSeriesBase<RealTimeRuntimeFullGcBufferItem> {
        internal RuntimeFullGcReferenceSeries(SeriesDataProvider<RealTimeRuntimeFullGcBufferItem> item, j.PlotMetric type, ViewContext presenter, bool separateThrows) : base(item, type, presenter, separateThrows) {
        }

        /// <summary>
        /// GcObjectReferences is the only supported kind; any other kind throws
        /// InvalidOperationException.
        /// </summary>
        protected override long GetItemValue(ref RealTimeRuntimeFullGcBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.GcObjectReferences: return item.ObjectReferencesCount;
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Called from the base constructor, so it must not rely on anything this class's
        /// constructor sets.
        /// </summary>
        protected override HistoryBuffer<int> SelectReportIndices(RuntimeRealTimeData runtime) {
            return runtime.FullGcReportIndices;
        }
    }
}
