/*
 * Concrete delta series over RealTimeDeltaBufferItem; the base class sums, across buffers, the
 * field picked here.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class DeltaInstancesSeries : DeltaSeriesBase<RealTimeDeltaBufferItem> {
        internal DeltaInstancesSeries(j.PlotMetric type, ViewContext owner, DeltaBufferView<RealTimeDeltaBufferItem> reportData) : base(type, owner, reportData) {
        }

        /// <summary>
        /// TotalInstances gives TotalInstancesCount and TotalBytes gives TotalBytesCount; any other
        /// j.PlotMetric throws InvalidOperationException.
        /// </summary>
        protected override long GetDeltaValue(ref RealTimeDeltaBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.TotalInstances: return item.TotalInstancesCount;
                case j.PlotMetric.TotalBytes: return item.TotalBytesCount;
                default: throw new InvalidOperationException();
            }
        }
    }
}
