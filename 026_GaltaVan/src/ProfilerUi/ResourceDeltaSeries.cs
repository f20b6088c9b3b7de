/*
 * Delta series over resource items; the constructor's thrown flag chooses between a resource's own
 * counts and its associated counts.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class ResourceDeltaSeries : DeltaSeriesBase<RealTimeResourceDeltaBufferItem> {
        private bool Trowing;

        internal ResourceDeltaSeries(j.PlotMetric type, ViewContext owner, DeltaBufferView<RealTimeResourceDeltaBufferItem> reportData, bool thrown) : base(type, owner, reportData) {
            Trowing = thrown;
        }

        /// <summary>
        /// With Trowing set, TotalInstances reads TotalAssociatedInstancesCount and TotalBytes
        /// reads TotalAssociatedBytesCount; otherwise the plain totals are read, and other kinds
        /// throw InvalidOperationException.
        /// </summary>
        protected override long GetDeltaValue(ref RealTimeResourceDeltaBufferItem item) {
            switch (Kind) {
                case j.PlotMetric.TotalInstances: return Trowing ? item.TotalAssociatedInstancesCount : item.TotalInstancesCount;
                case j.PlotMetric.TotalBytes: return Trowing ? item.TotalAssociatedBytesCount : item.TotalBytesCount;
                default: throw new InvalidOperationException();
            }
        }
    }
}
