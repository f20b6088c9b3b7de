/*
 * Per-type full-GC series, positioned by FullGcReportIndices, that sums for each row one of three
 * counters read from type buffer items.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace Profiler.Views
{
    internal sealed class TypeFullGcSeries :
        CompressedItemSeries<RealTimeTypeFullGcBufferItem>
    {
        internal TypeFullGcSeries(
            ItemBuffer<RealTimeTypeFullGcBufferItem> bufferList,
            SeriesField dataType, EntryContext realTimeTrace, bool showEntireRun) :
            base(bufferList,
                dataType, realTimeTrace, showEntireRun)
        {
        }

        protected override HistoryBuffer<int> SelectIndices(
            RuntimeRealTimeData runtimeData)
        {
            return runtimeData.FullGcReportIndices;
        }

        protected override long ReadValue(ref RealTimeTypeFullGcBufferItem gcReportBufferItem)
        {
            switch(j)
            {
                // The Changed fields read the item's LiveInstancesCount, LiveBytesCount and
                // DisposedInstancesCount in that order, with no further arithmetic. Any other j
                // throws InvalidOperationException.
                case SeriesField.ChangedLiveInstancesCount:
                        return gcReportBufferItem.LiveInstancesCount;

                case SeriesField.ChangedLiveBytesCount:
                        return gcReportBufferItem.LiveBytesCount;

                case SeriesField.ChangedDisposedInstancesCount:
                        return gcReportBufferItem.DisposedInstancesCount;
                   default:
                    throw new InvalidOperationException();
            }
        }
    }
}
