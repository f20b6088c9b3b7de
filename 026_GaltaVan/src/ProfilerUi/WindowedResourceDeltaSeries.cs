/*
 * Windowed rate series over resource items, where the throwing flag chooses associated counts over
 * the resource's own counts.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class WindowedResourceDeltaSeries : WindowedDeltaSeriesBase<RealTimeResourceDeltaBufferItem> {
        private bool Throwing;

        internal WindowedResourceDeltaSeries(j.PlotMetric type, ViewContext owner, DeltaBufferView<RealTimeResourceDeltaBufferItem> reportData, bool throwing) : base(type, owner, reportData) {
            this.Throwing = throwing;
        }

        /// <summary>
        /// AllocsPerSec reads allocated instances and BytesPerSec reads allocated bytes, taken from
        /// the associated fields when Throwing is set; other kinds throw InvalidOperationException.
        /// </summary>
        protected override long GetWindowedDeltaValue(ref RealTimeResourceDeltaBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.AllocsPerSec: return Throwing ? item.AllocedAssociatedInstancesCount : item.AllocedInstancesCount;
                case j.PlotMetric.BytesPerSec: return Throwing ? item.AllocedAssociatedBytesCount : item.AllocedBytesCount;
                default: throw new InvalidOperationException();
            }
        }
    }
}
