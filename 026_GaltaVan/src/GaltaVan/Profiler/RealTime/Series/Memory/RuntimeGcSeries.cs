/*
 * Turns GC report buffers into plotted series, and each subclass picks one field per item.
 * RuntimeGcSeries and GcEventSeries read per-GC items placed by GcReportIndices, while
 * RuntimeFullGcSeries reads full-GC items placed by FullGcReportIndices. GcEventSeries plots the
 * generation of each GC. After each successful update it may hide the first item, so callers see
 * one sample fewer and every index is shifted by one.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    #region RuntimeGcSeries
    internal class RuntimeGcSeries :
        RealTimeGcSeries<RealTimeRuntimeEntry, RealTimeRuntimeGcBufferItem>
    {
        internal RuntimeGcSeries(RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeRuntimeEntry, RealTimeRuntimeGcBufferItem> gcBuffers,
            bool connect)
            : base(type, gcBuffers, gcBuffers.RealTimeData.GcReportIndices, connect)
        { }

        /// <summary>
        /// Maps the plot type to one field of the per-GC item. Any type outside these seven throws
        /// InvalidOperationException.
        /// </summary>
        protected override double GetValueFromItem(ref RealTimeRuntimeGcBufferItem item)
        {
            switch (this.Type)
            {
                case RealTimePlotType.Gen0Gcs:
                    return item.Gen0GcCount;
                case RealTimePlotType.Gen1Gcs:
                    return item.Gen1GcCount;
                case RealTimePlotType.Gen2Gcs:
                    return item.Gen2GcCount;
                case RealTimePlotType.RootReferences:
                    return item.RootReferencesCount;
                case RealTimePlotType.NonNullRootReferences:
                    return item.NonNullRootReferencesCount;
                case RealTimePlotType.BytesMoved:
                    return item.BytesMoved;
                case RealTimePlotType.Generation:
                    return item.Generation;
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    internal class GcEventSeries :
        RealTimeGcSeries<RealTimeRuntimeEntry, RealTimeRuntimeGcBufferItem>
    {
        /// <summary>
        /// Number of leading items hidden from callers, either 0 or 1, recomputed on each
        /// successful update.
        /// </summary>
        private int nSkipItems;

        internal GcEventSeries(ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeRuntimeEntry, RealTimeRuntimeGcBufferItem> gcBuffers, bool connect)
            : base(RealTimePlotType.Generation, gcBuffers, gcBuffers.RealTimeData.GcReportIndices, connect)
        { }


        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            // When the base update returns false, the skip count from the previous update is kept.
            if (base.UpdateCore(allowStopOnPendingWrite))
            {
                var gcBuffer = this.GcBuffers;

                this.nSkipItems = 0;
                // Only a single unreduced buffer is checked. With several buffers or a reduced
                // one, nothing is skipped.
                if (gcBuffer.Count == 1 && !gcBuffer.IsReduced)
                {
                    var firstBuffer = gcBuffer[0];
                    if (firstBuffer.ExpandedCount > 0)
                    {
                        // A first item with a negative generation is hidden.
                        var prevItem = firstBuffer[firstBuffer.MinExpandedIndex];
                        if (prevItem.Generation < 0)
                            this.nSkipItems = 1;
                    }
                }

                return true;
            }

            return false;
        }

        public override int UpdatedCount
        {
            get
            {
                // For example, a base count of 5 with one skipped item gives 4.
                return base.UpdatedCount - this.nSkipItems;
            }
        }

        public override TimedSample<double> GetUpdatedSample(int index)
        {
            // With one item skipped, index 0 reads base index 1. This keeps samples in line with
            // UpdatedCount and GetUpdatedTimeStamp.
            return base.GetUpdatedSample(index + this.nSkipItems);
        }

        public override double GetUpdatedTimeStamp(int index)
        {
            return base.GetUpdatedTimeStamp(index + this.nSkipItems);
        }

        protected override double GetValueFromItem(ref RealTimeRuntimeGcBufferItem item)
        {
            // The plot type is fixed to Generation, so the value is read without checking Type.
            return item.Generation;
        }
    }

    internal class RuntimeFullGcSeries :
        RealTimeGcSeries<RealTimeRuntimeEntry, RealTimeRuntimeFullGcBufferItem>
    {
        internal RuntimeFullGcSeries(RealTimePlotType type, ExpandedBuffersCollection<RuntimeRealTimeData, RealTimeRuntimeEntry, RealTimeRuntimeFullGcBufferItem> gcBuffers,
            bool connect)
            : base(type, gcBuffers, gcBuffers.RealTimeData.FullGcReportIndices, connect)
        { }

        protected override double GetValueFromItem(ref RealTimeRuntimeFullGcBufferItem item)
        {
            // Only ObjectReferences is read from full-GC items. Any other type throws
            // InvalidOperationException.
            switch (this.Type)
            {
                case RealTimePlotType.ObjectReferences:
                    return item.ObjectReferencesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
    #endregion RuntimeGcSeries
}
