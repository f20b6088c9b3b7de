/*
 * Full-GC series over runtime buffer items, positioned by FullGcReportIndices. When j is
 * ObjectReferencesCount it yields each item's ObjectReferencesCount, and it throws
 * InvalidOperationException for any other j.
 */
using System;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace Profiler.Views
{
    internal sealed class RuntimeFullGcSeries :
        CompressedItemSeries<RealTimeRuntimeFullGcBufferItem>
    {
        internal RuntimeFullGcSeries(
            ItemBuffer<RealTimeRuntimeFullGcBufferItem> bufferList,
            SeriesField dataType, EntryContext realTimeTrace, bool showEntireRun) :
            base(bufferList,
                dataType, realTimeTrace, showEntireRun)
        {
        }

        protected override HistoryBuffer<int> SelectIndices(
            RuntimeRealTimeData runtimeData)
        {
            // Reads the same FullGcReportIndices property that TypeFullGcSeries uses.
            return runtimeData.FullGcReportIndices;
        }

        protected override long ReadValue(ref RealTimeRuntimeFullGcBufferItem gcReportBufferItem)
        {
            switch(j)
            {
                case SeriesField.ObjectReferencesCount:
                    return gcReportBufferItem.ObjectReferencesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
