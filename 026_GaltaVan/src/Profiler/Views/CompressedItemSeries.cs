/*
 * Builds chart rows by summing one item value across a list of expanded buffers and pairing that
 * sum with a value from b, picked through a report index buffer. Subclasses supply the index
 * buffer and the item field to read. In expanded mode each component gives two rows, followed by
 * rows past the last report index. MarkPending sets a flag that turns the next commit into a base
 * clear.
 */
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace Profiler.Views
{
    internal abstract class CompressedItemSeries<TBufferItem> :
        ChartSeriesBase where TBufferItem : ICompressedItem<TBufferItem>
    {
        private ExpandedBufferList<TBufferItem> srcEntryList;
        private HistoryBuffer<int> reportIndexBuffer;
        private ItemBuffer<TBufferItem> bufferList;
        private bool showEntireRun;
        private bool effectiveShowEntireRun;
        /// <summary>
        /// Called from the base constructor, so overrides run before the derived constructor body
        /// and should rely only on the argument.
        /// </summary>
        protected abstract HistoryBuffer<int> SelectIndices(
            RuntimeRealTimeData runtimeData);
        protected abstract long ReadValue(ref TBufferItem gcReportBufferItem);

        internal CompressedItemSeries(
            ItemBuffer<TBufferItem> bufferList,
            SeriesField dataType, EntryContext realTimeTrace, bool showEntireRun) :
            base(realTimeTrace, dataType)
        {
            this.bufferList = bufferList;
            this.srcEntryList = bufferList.Th(realTimeTrace);
            this.showEntireRun = showEntireRun;

            // The cast throws InvalidCastException unless realTimeTrace.l.N is a
            // RuntimeRealTimeData.
            RuntimeRealTimeData runtimeData =
                (RuntimeRealTimeData) realTimeTrace.l.N;

            this.reportIndexBuffer = SelectIndices(runtimeData);


        }

        internal bool IsExpanded
        {
            get
            {
                return this.showEntireRun;
            }
        }

        internal override void ClearPending()
        {
            this.effectiveShowEntireRun = false;
            base.ClearPending();
        }

        /// <summary>
        /// After MarkPending has set the flag, this resets the flag and clears the base state
        /// instead of committing. Otherwise it commits normally.
        /// </summary>
        internal override void CommitPending()
        {
            if (this.effectiveShowEntireRun)
            {
                this.effectiveShowEntireRun = false;
                base.ClearPending();
            }
            else
            {
                base.CommitPending();
            }
        }

        internal void MarkPending()
        {
            if (this.showEntireRun)
            {
                this.effectiveShowEntireRun = true;
                base.CommitPending();
            }

        }

        public override bool FillPoint(int index, ChartRow row)
        {
            double sumValue = 0;
            int bufferStartIndex = this.srcEntryList.S;
            int componentIndex;
            int componentOffset;
            int reportLineCount;
            // Components are counted back from the end. With S = 3, rows 0 to 4 map to components
            // -3, -3, -2, -2, -1 with offsets 0, 1, 0, 1, 0. Rows 5 and 6 stay on component -1
            // with reportLineCount 1 and 2.
            if (this.showEntireRun)
            {
                int doubleBufferStartIndex = bufferStartIndex * 2 - 1;
                if (index >= doubleBufferStartIndex)
                {
                    componentIndex = -1;
                    reportLineCount = (index - doubleBufferStartIndex) + 1;
                    componentOffset = 0;
                }
                else
                {
                    componentIndex = (index / 2) - bufferStartIndex;
                    componentOffset = index & 1;
                    reportLineCount = 0;
                }
            }
            else
            {
                // Row i maps to component i - S, so row 0 lies S components before the end.
                componentIndex = index - bufferStartIndex;
                componentOffset = 0;
                reportLineCount = 0;
            }

            for (int i = 0; i < this.srcEntryList.L; i++)
            {
                ExpandedBuffer<TBufferItem> buffer = this.srcEntryList[i];
                int bufferIndex = componentIndex + buffer.ExpandedTotalCount;

                // A position before LinearIndexBase is no longer stored. A reduced buffer then
                // makes the whole sum NaN, and any other buffer is skipped.
                if (bufferIndex < buffer.LinearIndexBase)
                {
                    // Reduced buffer
                    if (buffer.IsReduced)
                    {
                        sumValue = double.NaN;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                TBufferItem gcReportBufferItem = buffer[bufferIndex];
                sumValue += ReadValue(ref gcReportBufferItem);
            }

            // Odd rows take the next component's report index through the offset, and
            // reportLineCount steps past the last index.
            int reportIndex = reportIndexBuffer[
                reportIndexBuffer.TotalCount + componentIndex + componentOffset];
            reportIndex += reportLineCount;
            double sumValueRounded = ((HistoryBuffer<double>) b)[reportIndex];

            row.E[0].b = sumValueRounded;

            row.E[1].b = sumValue;
            return true;
        }

        public override int GetCount()
        {
            int componentCount = this.srcEntryList.S;
            if (componentCount == 0)
            {
                return 0;
            }
            else if (this.showEntireRun)
            {
                // With S = 3, b.TotalCount = 10 and a last report index of 7, this gives 5 + 10 -
                // 7 - 1 = 7 rows, and the last row reads b at index 9.
                return (componentCount * 2) - 1 + ((HistoryBuffer<double>) b).TotalCount
                    - reportIndexBuffer[reportIndexBuffer.TotalCount - 1] - 1;
            }
            else
            {
                return componentCount;
            }
        }

        public override ChartColumnType[] GetColumnTypes()
        {
            var results = new ChartColumnType[2];
            results[1] = ChartColumnType.Value;
            return results;
        }
    }
}
