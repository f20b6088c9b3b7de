/*
 * Windowed rate series over RealTimeDeltaBufferItem; the base class turns the allocation count or
 * bytes picked here into a rate over a time window.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class WindowedDeltaAllocSeries : WindowedDeltaSeriesBase<RealTimeDeltaBufferItem> {
        internal WindowedDeltaAllocSeries(j.PlotMetric type, ViewContext owner, DeltaBufferView<RealTimeDeltaBufferItem> reportData) : base(type, owner, reportData) {
        }

        /// <summary>
        /// AllocCount reads AllocsCount and AllocBytes reads BytesCount; other kinds throw
        /// InvalidOperationException.
        /// </summary>
        protected override long GetWindowedDeltaValue(ref RealTimeDeltaBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.AllocCount: return item.AllocsCount;
                case j.PlotMetric.AllocBytes: return item.BytesCount;
                default: throw new InvalidOperationException();
            }
        }
    }
}
