/*
 * Supplies the value for each delta buffer item to the per-second base series, reading the
 * allocation count or the byte count according to the plot type fixed at construction.
 */
using System;

using GaltaVan.Application;
using GaltaVan.Core;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory {
    internal class TypeSummaryAveragingSeries : RealTimePerSecSeries<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeDeltaBufferItem> {
        internal TypeSummaryAveragingSeries(RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeTypeSummaryEntry, RealTimeDeltaBufferItem> deltaBuffers)
            : base(type, deltaBuffers) {
        }

        protected override double GetValueFromItem(ref RealTimeDeltaBufferItem item) {
            switch (Type) {
                case RealTimePlotType.AllocsPerSec:
                    return item.AllocsCount;
                case RealTimePlotType.BytesPerSec:
                    return item.BytesCount;
                // Plot types other than allocations and bytes throw only when a value is first
                // read, not when the series is built.
                default:
                    throw new InvalidOperationException("Invalid Type");
            }
        }
    }
}
