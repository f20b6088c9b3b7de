/*
 * Turns the compressed delta buffer of one real-time entry into aggregated values at a chosen
 * report index. The constructor checks the index and decides whether totals at the last report are
 * wanted. It then measures an averaging window backwards from the report and derives the change
 * thresholds. UpdateAggregatedList picks compressed indices for each entry and hands them to
 * UpdateUsingIndices, which adds the total size and the allocation rate. Subclasses supply the
 * buffer and the size accessors.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public abstract class RealTimeDeltaAggregator<TBufferItem>
        where TBufferItem : IEquatable<TBufferItem>
    {
        /// <summary>
        /// A window shorter than this leaves averagingTime at zero, and UpdateUsingIndices then
        /// adds nothing.
        /// </summary>
        private const double MinAveragingTime = 0.1;
        private readonly int expandedCurIndex;
        private readonly RealTimeDataBase realTimeData;
        /// <summary>
        /// A buffer whose LastChangeCount exceeds this value flags the total as changed in
        /// AddDelta.
        /// </summary>
        private readonly int endLastKnownReportIndex;
        /// <summary>
        /// A buffer whose LastChangeCount exceeds this value flags the allocation rate, or the
        /// reduce level, as changed.
        /// </summary>
        private readonly int reportedIndexAdjust;
        private readonly bool wantsTotalValues;

        private int averagingIndexCount;
        private int firstReportIndex;
        private double averagingTime;

        internal RealTimeDataBase RealTimeData => realTimeData;

        internal abstract CompressedBuffer<TBufferItem> GetBuffer(RealTimeDataEntry entry);

        internal abstract ExtendedSize GetAllocedSize(ref TBufferItem item);

        internal abstract ExtendedSize GetTotalSize(ref TBufferItem item);

        /// <summary>
        /// Arguments must give a reportIndex below ReportTimes.TotalCount, or the constructor
        /// throws.
        /// </summary>
        protected RealTimeDeltaAggregator(RealTimeDataBase realTimeData, double wantedAveraging, int lastAveragingReportCount, int reportIndex, int lastKnownReportCount)
        {
            this.realTimeData = realTimeData;
            this.expandedCurIndex = reportIndex;
            int reportCount = realTimeData.ReportTimes.TotalCount;

            if (reportIndex >= reportCount)
            {
                throw new ArgumentOutOfRangeException(nameof(reportIndex), "reportIndex must be less than report count.");
            }

            // Only the newest report reads the buffer's last compressed indices; earlier reports
            // look up their own index.
            this.wantsTotalValues = reportIndex == reportCount - 1;

            // Must run before reportedIndexAdjust is computed, because that uses
            // averagingIndexCount.
            this.ComputeAveraging(wantedAveraging, lastAveragingReportCount);

            this.endLastKnownReportIndex = lastKnownReportCount;

            // Example: lastKnownReportCount 50, lastAveragingReportCount 10, TotalCount 60 and
            // averagingIndexCount 8 give min(40, 52) = 40.
            this.reportedIndexAdjust = Math.Min(lastKnownReportCount - lastAveragingReportCount, realTimeData.ReportTimes.TotalCount - averagingIndexCount);
        }

        internal void UpdateAggregatedList(AggregatedRealTimeEntryData item, RealTimeDataEntry entry)
        {
            CompressedBuffer<TBufferItem> buf = this.GetBuffer(entry);

            if (this.wantsTotalValues)
            {
                if (buf.ExpandedCount > 0)
                {
                    var lastIndex = buf.GetLastCompressedIndices();
                    this.UpdateUsingIndices(item, buf, lastIndex);
                }
            }
            else
            {
                // An earlier report can only be read when it is not below the buffer's
                // LinearIndexBase and the buffer holds expanded items.
                if (expandedCurIndex >= buf.LinearIndexBase && buf.ExpandedCount > 0)
                {
                    var curIndex = buf.GetCompressedIndices(expandedCurIndex);
                    this.UpdateUsingIndices(item, buf, curIndex);
                }
                else if (buf.IsReduced)
                {
                    // A report that falls before the retained range of a reduced buffer marks both
                    // the allocation base and the delta as reduced instead of adding values.
                    item.AggregateReducedAllocsBase(true);
                    item.AggregateReducedDelta(true);
                }
            }
        }

        internal bool IsTotalReduceLevelChanged(RealTimeDataEntry entry)
        {
            CompressedBuffer<TBufferItem> buf = this.GetBuffer(entry);
            return buf.LastChangeCount > this.reportedIndexAdjust;
        }

        /// <summary>
        /// Adds the total size at the report, then sums allocations over the averaging window by
        /// walking compressed items backwards. Each item is weighted by the number of reports it
        /// spans.
        /// </summary>
        private void UpdateUsingIndices(AggregatedRealTimeEntryData item, CompressedBuffer<TBufferItem> buf, CompressedIndices curIndex)
        {
            if (this.averagingTime > 0)
            {
                int compIndex = curIndex.CompressedIndex;
                var compItem = buf.GetAtCompressedIndex(compIndex);
                var itemData = compItem.Item;

                item.AddDelta(
                    this.GetTotalSize(ref itemData),
                    buf.LastChangeCount > endLastKnownReportIndex);

                // curIndex is at the updated report index causing allocations
                int nextIndex = expandedCurIndex + 1;
                int instancesCount = 0;
                long totalBytes = 0;

                int prevCurIndex;
                // Example: expandedCurIndex 10 and firstReportIndex 7, with items at ReportIndex 9
                // then 5. The spans are 11-9=2 and 9-max(5,7)=2, which gives 4 reports, indices 7
                // to 10.
                for (int prevIndex = compIndex; nextIndex > firstReportIndex; nextIndex = prevCurIndex)
                {
                    var allocSize = GetAllocedSize(ref itemData);
                    prevCurIndex = Math.Max(compItem.ReportIndex, firstReportIndex);
                    int curReportCount = (nextIndex - prevCurIndex);

                    instancesCount += allocSize.InstancesCount * curReportCount;
                    totalBytes += allocSize.BytesCount * curReportCount;

                    prevIndex -= 1;
                    if (prevIndex < 0)
                    {
                        // There are no earlier compressed items, so the rest of the window adds
                        // nothing.
                        break;
                    }

                    compItem = buf.GetAtCompressedIndex(prevIndex);
                    itemData = compItem.Item;
                }

                // Dividing the summed allocations by averagingTime turns them into a rate per time
                // unit.
                item.AddAllocsBase(
                    instancesCount / averagingTime,
                    totalBytes / averagingTime,
                    buf.LastChangeCount > reportedIndexAdjust);
            }
        }

        internal int AveragingIndexCount => averagingIndexCount;

        /// <summary>
        /// Steps back from the report until the time difference reaches wantedAveraging or the
        /// retained history runs out. Example: times 5.0, 4.6 and 3.9 at indices 10, 9 and 8 with
        /// wanted 1.0 give lastIndex 2, totalTime 1.1 and firstReportIndex 9.
        /// </summary>
        private void ComputeAveraging(double wantedAveraging, double wantedLastCount)
        {
            this.averagingIndexCount = 0;
            this.firstReportIndex = 0;
            this.averagingTime = 0;

            TimeCollection times = realTimeData.AccumulatedReportTimes;

            int maxIndexCount = expandedCurIndex - times.LinearIndexBase;
            // With no earlier retained times, the averaging stays at zero.
            if (maxIndexCount <= 0)
            {
                return;
            }

            double lastTime = times[expandedCurIndex];

            double totalTime = 0;
            int lastIndex = 0;

            while (totalTime < wantedAveraging && lastIndex < maxIndexCount)
            {
                ++lastIndex;
                totalTime = lastTime - times[expandedCurIndex - lastIndex];
            }

            // Only set the data is the averagingTime is big enough,
            // If not the entire aggregation logic will be skipped
            if (totalTime >= MinAveragingTime)
            {
                averagingIndexCount = lastIndex;
                averagingTime = totalTime;
                firstReportIndex = expandedCurIndex - lastIndex + 1;
            }
        }
    }
}
