/*
 * Per-GC series over runtime buffer items, positioned by GcReportIndices rather than the full-GC
 * indices. ReadValue maps j to one counter of the item: a generation count, a root reference count
 * or the bytes moved. The base class sums that counter over all buffers for each row.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace Profiler.Views
{
    internal sealed class RuntimeGcSeries :
        CompressedItemSeries<RealTimeRuntimeGcBufferItem>
    {
        internal RuntimeGcSeries(
            ItemBuffer<RealTimeRuntimeGcBufferItem> bufferList,
            SeriesField dataType, EntryContext realTimeTrace, bool showEntireRun) :
            base(bufferList,
                dataType, realTimeTrace, showEntireRun)
        {
        }

        protected override HistoryBuffer<int> SelectIndices(
            RuntimeRealTimeData runtimeData)
        {
            return runtimeData.GcReportIndices;
        }

        protected override long ReadValue(ref RealTimeRuntimeGcBufferItem gcReportBufferItem)
        {
            switch(j)
            {
                case SeriesField.Gen0GcCount:
                    return gcReportBufferItem.Gen0GcCount;
                case SeriesField.Gen1GcCount:
                    return gcReportBufferItem.Gen1GcCount;
                case SeriesField.Gen2GcCount:
                    return gcReportBufferItem.Gen2GcCount;
                case SeriesField.RootReferencesCount:
                    return gcReportBufferItem.RootReferencesCount;
                case SeriesField.NonNullRootReferencesCount:
                    return gcReportBufferItem.NonNullRootReferencesCount;
                // TotalBytesMoved reads the item's BytesMoved field, and any j outside these six
                // cases throws InvalidOperationException.
                case SeriesField.TotalBytesMoved:
                    return gcReportBufferItem.BytesMoved;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
